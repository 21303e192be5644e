/*
 * Holds program-wide company settings as a persisted XPO object: bank and factoring data, invoice
 * and document number counters with their formats, and links to the managing company, the DPSC
 * institution and the agent. The IInstitution, IAdresse and IBetrieb name and address members read
 * from ManagingCompany, while the IBetrieb bank members forward to this object's own columns.
 * BuildMetadata adds validation rules, most of which only apply once Agent is set.
 * GetNextInvoiceNo and GetNextDocumentNo start by releasing the record lock and throw if that
 * fails, so they follow a successful LockInvoiceNo; they then increment a counter in a separate
 * UnitOfWork and return the committed value. GetInvoiceNoNumeric, GetInvoiceNoAsTaxField and
 * GetInvoiceNoFormatted then render a number for a given invoice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading;
using DevExpress.Xpo;
using Advantage.Data.Provider;
using NLog;
using sytevel.Common.Core;
using sytevel.Common.Attributes;
using sytevel.Common.Logging;
using sytevel.Common.Core.Xpo.DataAnnotations;
using sytevel.Common.Core.Xml;
using sytevel.Common.Extensions;
using sytevel.Common.Enumerations;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using Enums = sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IN
{
    /// <summary>
    /// Mit dieser Klasse werden Einstellungen geführt, die programmweit anwendbar sein sollen bzw. müssen.
    /// </summary>
    [DBObjectType(ClassID = "631")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class CompanyPreferences : _Preferences, IBetrieb
    {
        /// <summary>
        /// Class-wide NLog logger that the counter and lock methods use to record the object key
        /// and the counter values.
        /// </summary>
        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Diese Klasse dient lediglich zum Speichern der IKs, für die bereits Abrechnungen versandt wurden.
        /// </summary>
        public class VersandteMails
        {
            /// <summary>
            /// Starts as an empty list, so the file that GetIsVersendet writes on first use holds
            /// no IKs and the first lookup returns false.
            /// </summary>
            public List<string> IKs { get; set; } = new List<string>();
        }

        /// <summary>
        /// Implementierung der Schnittstelle IInstitution
        /// </summary>
        string IInstitution.Name1
        {
            // These explicit interface getters return null when no ManagingCompany is linked,
            // instead of throwing.
            get { return ManagingCompany?.Name1; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IInstitution
        /// </summary>
        string IInstitution.Name2
        {
            get { return ManagingCompany?.Name2; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Strasse
        {
            // The getter tolerates a missing ManagingCompany, but the setter writes straight
            // through to it and throws NullReferenceException when none is linked; the same holds
            // for every IAdresse setter below.
            get { return ManagingCompany?.Street; }
            set { ManagingCompany.Street = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Plz
        {
            get { return ManagingCompany?.Zip; }
            set { ManagingCompany.Zip = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Ort
        {
            get { return ManagingCompany?.City; }
            set { ManagingCompany.City = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Land
        {
            get { return ManagingCompany?.Country; }
            set { ManagingCompany.Country = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Telefon
        {
            get { return ManagingCompany?.Telephone; }
            set { ManagingCompany.Telephone = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Geschaeftlich
        {
            get { return ManagingCompany?.BusinessPhone; }
            set { ManagingCompany.BusinessPhone = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Mobil
        {
            get { return ManagingCompany?.CellPhone; }
            set { ManagingCompany.CellPhone = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.Fax
        {
            get { return ManagingCompany?.Telefax; }
            set { ManagingCompany.Telefax = value; }
        }

        /// <summary>
        /// Implementierung der Schnittstelle IAdresse
        /// </summary>
        string IAdresse.EMail
        {
            get { return ManagingCompany?.Email; }
            set { ManagingCompany.Email = value; }
        }

        string IBetrieb.Praxisbezeichnung
        {
            // Unlike the other name members, this one yields an empty string rather than null when
            // ManagingCompany or its DisplayCaption is null.
            get { return ManagingCompany?.DisplayCaption ?? String.Empty; }
        }

        string IBetrieb.IK
        {
            // The IK comes from the managing company, not from DpscInstitutionNo, which GetInfo
            // and the validation rules use.
            get { return ManagingCompany?.InstitutionNo; }
        }

        string IBetrieb.Nachname
        {
            get { return ManagingCompany?.Lastname; }
        }

        string IBetrieb.Vorname
        {
            get { return ManagingCompany?.Firstname; }
        }

        string IBetrieb.Bank1
        {
            // The bank members read and write this object's own persisted columns rather than
            // ManagingCompany, so they work without a linked company.
            get { return this.Bank1; }
            set { this.Bank1 = value; }
        }

        string IBetrieb.IBAN1
        {
            get { return this.IBAN1; }
            set { this.IBAN1 = value; }
        }

        string IBetrieb.BIC1
        {
            get { return this.BIC1; }
            set { this.BIC1 = value; }
        }

        /// <summary>
        /// Caches the GetInfo result for the lifetime of this instance. Null means not yet
        /// computed, so an empty-string result is cached as well.
        /// </summary>
        private string _info = null;

        string IBetrieb.Info
        {
            get { return this.GetInfo(); }
        }

        private string GetInfo()
        {
            // Once set, the cached value is returned even if DpscInstitutionNo or
            // FactoringAccountType change later on this instance.
            if (_info != null)
            {
                return _info;
            }

            // The checks run in priority order. A DPSC IK together with account type A yields "A"
            // without querying invoices. Only otherwise does GetIsSelbstAbrechner hit the
            // database, giving "0" when it finds matching invoices and an empty string when it
            // does not.
            if (!String.IsNullOrEmpty(this.DpscInstitutionNo) && this.FactoringAccountType == Enums.FactoringAccountType.A)
            {
                _info = "A";
            }
            else if (this.GetIsSelbstAbrechner())
            {
                _info = "0";
            }
            else
            {
                _info = String.Empty;
            }
            return _info;
        }

        private bool GetIsSelbstAbrechner()
        {
            var abrechnungsbetrieb = this.ManagingCompany;
            // Fixed cutoff parsed with the invariant culture, so the exact format string matches
            // whatever the thread culture is. Invoices created before it are ignored.
            var vergleichsdatum = DateTime.ParseExact("2019-10-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // True when at least one invoice of the managing company, created on or after the
            // cutoff, has one of the three II_302 document types. The matches are loaded into a
            // list before Any is checked.
            return base.Session.Query<Invoice>().Where(i => i.CreationDate >= vergleichsdatum &&
                                                            i.Company == abrechnungsbetrieb &&
                                                            (i.DocumentType == Enums.DocumentType.II_302E ||
                                                             i.DocumentType == Enums.DocumentType.II_302T ||
                                                             i.DocumentType == Enums.DocumentType.II_302E_EXT)).ToList().Any();
        }

        /// <summary>
        /// Ermittelt, ob für das IK bereits eine Abrechnung gesondert per Mail versendet wurde.
        /// </summary>
        /// <param name="ik">IK, für das geprüft werden soll.</param>
        /// <returns>True, wenn das IK als versendet markiert ist, ansonsten False</returns>
        public bool GetIsVersendet(string ik)
        {
            // The path is relative to the process working directory and is named per data layer by
            // its Registration value, so each registration keeps its own list.
            string fn = ".\\daten\\" + this.GetDataLayer().Registration + "_VersandteMails.xml";
            // On first use an empty list is written, so the read below always finds a file.
            if (!File.Exists(fn))
            {
                XmlHelper.XmlSerialize(new VersandteMails(), fn);
            }

            // The whole file is deserialized on every call. The match uses exact, case-sensitive
            // string equality, and an IK absent from the list gives false.
            return XmlHelper.XmlUnSerialize<VersandteMails>(fn).IKs.Where(i => i == ik).Any();
        }

        // metadata builder
        public static void BuildMetadata(Common.Core.Xpo.DataAnnotations.MetadataBuilders.XPMetadataBuilder<CompanyPreferences> builder)
        {
            // Each Required rule pairs a predicate, where false marks the value as invalid, with
            // the message shown in that case. FactoringAccountType only fails when an Agent is set
            // and the type is None; without an Agent any value passes.
            builder.Property(x => x.FactoringAccountType).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (p == Enums.FactoringAccountType.None))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Der AccountTyp  für den Abrechnungsdienst muss angegeben werden.";
                });

            // FactoringPartner, FactoringIBAN, FactoringBIC and DebitAccount follow one pattern: a
            // null or empty value fails only while Agent is set.
            builder.Property(x => x.FactoringPartner).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (String.IsNullOrEmpty(p)))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Der FactoringPartner muss angegeben werden.";
                });

            builder.Property(x => x.FactoringIBAN).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (String.IsNullOrEmpty(p)))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Die IBAN für den FactoringPartner muss angegeben werden.";
                });

            builder.Property(x => x.FactoringBIC).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (String.IsNullOrEmpty(p)))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Die BIC für den FactoringPartner muss angegeben werden.";
                });

            // DebitAccount is also read by GetInvoiceNoAsTaxField, which throws if it is empty for
            // an Abrechnungsdienst invoice.
            builder.Property(x => x.DebitAccount).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (String.IsNullOrEmpty(p)))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Das DebitAccount muss angegeben werden.";
                });

            // Checked against null rather than emptiness, since the value is a nullable date.
            builder.Property(x => x.PredecessorExpiration).Required(
                (p, x) =>
                {
                    if ((x.Agent != null) && (p == null))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Das PredecessorExpiration Datum muss angegeben werden.";
                });

            builder.Property(x => x.DpscInstitutionNo).Required(
                (p, x) =>
                {
                    // The DPSC IK is only demanded when an Agent is set and the account type is
                    // not A. Example: with an Agent, type None and an empty IK, the rule fails;
                    // with an Agent, type A and an empty IK, it passes.
                    if ((x.Agent != null) && (String.IsNullOrEmpty(p)) && (x.FactoringAccountType != Enums.FactoringAccountType.A))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return "Das IK für den Abrechnungsdienst muss angegeben werden.";
                });

            builder.Property(x => x.ManagingCompany).MatchesInstanceRule(
                (p, x) =>
                {
                    // Fails only when a ManagingCompany is set, differs from this object's own
                    // Company, and reports itself as a company of the Abrechnungsdienst. A company
                    // that manages itself always passes.
                    if ((x.ManagingCompany != null) && (!x.ManagingCompany.Equals(x.Company)) && (x.ManagingCompany.IsCompanyOfAbrechnungsdienst()))
                    {
                        return false;
                    }

                    return true;
                },
                (p, x) =>
                {
                    return String.Format("Der Betrieb '{0}' kann nicht über den Betrieb '{1}' abrechnen, da dieser für den Abrechnungdienst konfiguriert ist.'", 
                        x.Company.DisplayCaption, x.ManagingCompany.DisplayCaption);
                });
        }

        // ctor
        public CompanyPreferences(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Account and bank data come in two slots, 1 and 2. Size caps each column's length, here
        /// at 10 characters.
        /// </summary>
        [Persistent("Account1"), Size(10)]
        public String Account1
        {
            get { return account1; }
            set { base.SetPropertyValue("Account1", ref account1, value); }
        }

        [Persistent("Account2"), Size(10)]
        public String Account2
        {
            get { return account2; }
            set { base.SetPropertyValue("Account2", ref account2, value); }
        }
        string account1;
        string account2;

        [Persistent("Bank1"), Size(35)]
        public String Bank1
        {
            get { return bank1; }
            set { base.SetPropertyValue("Bank1", ref bank1, value); }
        }

        [Persistent("Bank2"), Size(35)]
        public String Bank2
        {
            get { return bank2; }
            set { base.SetPropertyValue("Bank2", ref bank2, value); }
        }
        string bank1;
        string bank2;

        [Persistent("BankCode1"), Size(10)]
        public String BankCode1
        {
            get { return bankCode1; }
            set { base.SetPropertyValue("BankCode1", ref bankCode1, value); }
        }

        [Persistent("BankCode2"), Size(10)]
        public String BankCode2
        {
            get { return bankCode2; }
            set { base.SetPropertyValue("BankCode2", ref bankCode2, value); }
        }
        string bankCode1;
        string bankCode2;

        /// <summary>
        /// Nullable counter that GetNextInvoiceNo reads and advances. A new object starts at 1, so
        /// the first number issued is 2.
        /// </summary>
        [Persistent("InvoiceNoCounter")]
        public int? InvoiceNoCounter
        {
            get { return invoiceNoCounter; }
            set { base.SetPropertyValue<Nullable<int>>("InvoiceNoCounter", ref invoiceNoCounter, value); }
        }
        int? invoiceNoCounter;

        /// <summary>
        /// Persisted through EnumStringValueConverter into a column of at most 20 characters.
        /// GetInvoiceNoFormatted falls back to this value's GetEnumValue text when InvoiceNoMask is
        /// empty.
        /// </summary>
        [Persistent("InvoiceNoFormat")]
        [Size(20)]
        [ValueConverter(typeof(Common.Core.Xpo.Converters.EnumStringValueConverter<Enums.InvoiceNoFormat>))]
        public Enums.InvoiceNoFormat InvoiceNoFormat
        {
            get { return invoiceNoFormat; }
            set { base.SetPropertyValue<Enums.InvoiceNoFormat>("InvoiceNoFormat", ref invoiceNoFormat, value); }
        }
        Enums.InvoiceNoFormat invoiceNoFormat;


        /// <summary>
        /// A non-empty mask takes precedence over InvoiceNoFormat in GetInvoiceNoFormatted and may
        /// contain the tokens %C, %# and %Y.
        /// </summary>
        [Persistent("InvoiceNoMask")]
        [Size(20)]
        public String InvoiceNoMask
        {
            get { return invoiceNoMask; }
            set { base.SetPropertyValue("InvoiceNoMask", ref invoiceNoMask, value); }
        }
        string invoiceNoMask;

        /// <summary>
        /// Persisted to the column DocumentSheme, while the name passed to SetPropertyValue, and so
        /// used for change notifications, is DocumentScheme.
        /// </summary>
        [Persistent("DocumentSheme")]
        [Size(3)]
        [ValueConverter(typeof(Common.Core.Xpo.Converters.EnumStringValueConverter<Enums.DocumentScheme>))]
        public Enums.DocumentScheme DocumentScheme
        {
            get { return documentScheme; }
            set { base.SetPropertyValue<Enums.DocumentScheme>("DocumentScheme", ref documentScheme, value); }
        }
        Enums.DocumentScheme documentScheme;

        /// <summary>
        /// Persisted to the column DpscUsed, while change notifications use the name IsDpscUsed.
        /// </summary>
        [Persistent("DpscUsed")]
        public bool? IsDpscUsed
        {
            get { return isDpscUsed; }
            set { base.SetPropertyValue<Nullable<bool>>("IsDpscUsed", ref isDpscUsed, value); }
        }
        bool? isDpscUsed;

        /// <summary>
        /// Counterpart of InvoiceNoCounter for CS_Employee documents, advanced by GetNextDocumentNo
        /// with the same start at 1 and the same wrap after 999999.
        /// </summary>
        [Persistent("DocumentNoCounter")]
        public int? DocumentNoCounter
        {
            get { return documentNoCounter; }
            set { base.SetPropertyValue<Nullable<int>>("DocumentNoCounter", ref documentNoCounter, value); }
        }
        int? documentNoCounter;

        [Persistent("DocumentNoFormat")]
        [Size(20)]
        [ValueConverter(typeof(Common.Core.Xpo.Converters.EnumStringValueConverter<Enums.DocumentNoFormat>))]
        public Enums.DocumentNoFormat DocumentNoFormat
        {
            get { return documentNoFormat; }
            set { base.SetPropertyValue<Enums.DocumentNoFormat>("DocumentNoFormat", ref documentNoFormat, value); }
        }
        Enums.DocumentNoFormat documentNoFormat;

        /// <summary>
        /// When not empty, overrides DocumentNoFormat in GetInvoiceNoFormatted for CS_Employee
        /// invoices.
        /// </summary>
        [Persistent("DocumentNoMask")]
        [Size(20)]
        public String DocumentNoMask
        {
            get { return documentNoMask; }
            set { base.SetPropertyValue("DocumentNoMask", ref documentNoMask, value); }
        }
        string documentNoMask;

        [Persistent("SalesTaxNo")]
        [Size(20)]
        public String SalesTaxNo
        {
            get { return salesTaxNo; }
            set { base.SetPropertyValue("SalesTaxNo", ref salesTaxNo, value); }
        }
        string salesTaxNo;

        /// <summary>
        /// Kept private, but the Persistent attribute maps it to the column SalesTaxFree, so XPO
        /// still loads and saves it.
        /// </summary>
        [Persistent("SalesTaxFree")]
        private bool? IsSalesTaxFree
        {
            get { return isSalesTaxFree; }
            set { base.SetPropertyValue<Nullable<bool>>("IsSalesTaxFree", ref isSalesTaxFree, value); }
        }
        bool? isSalesTaxFree;

        /// <summary>
        /// The value of DebitAccount.Right(4) forms part of the Q-prefixed number built by
        /// GetInvoiceNoAsTaxField.
        /// </summary>
        [Persistent("DebitAccount")]
        [Size(10)]
        public String DebitAccount
        {
            get { return debitAccount; }
            set { base.SetPropertyValue("DebitAccount", ref debitAccount, value); }
        }
        string debitAccount;

        [Persistent("FactoringPartner")]
        [Size(50)]
        public String FactoringPartner
        {
            get { return factoringPartner; }
            set { base.SetPropertyValue("FactoringPartner", ref factoringPartner, value); }
        }
        string factoringPartner;

        [Persistent("FactoringBankCode")]
        [Size(8)]
        public String FactoringBankCode
        {
            get { return factoringBankCode; }
            set { base.SetPropertyValue("FactoringBankCode", ref factoringBankCode, value); }
        }
        string factoringBankCode;

        [Persistent("FactoringAccount")]
        [Size(10)]
        public String FactoringAccount
        {
            get { return factoringAccount; }
            set { base.SetPropertyValue("FactoringAccount", ref factoringAccount, value); }
        }
        string factoringAccount;

        /// <summary>
        /// Single-character column. Value A changes the GetInfo result and lifts the
        /// DpscInstitutionNo requirement, while None fails validation once an Agent is set.
        /// </summary>
        [Persistent("FactoringAccountType")]
        [Size(1)]
        [ValueConverter(typeof(Common.Core.Xpo.Converters.EnumStringValueConverter<Enums.FactoringAccountType>))]
        public Enums.FactoringAccountType FactoringAccountType
        {
            get { return factoringAccountType; }
            set { base.SetPropertyValue<Enums.FactoringAccountType>("FactoringAccountType", ref factoringAccountType, value); }
        }
        Enums.FactoringAccountType factoringAccountType;

        [Persistent("FactoringIBAN"), Size(27)]
        public String FactoringIBAN
        {
            get { return factoringIBAN; }
            set { base.SetPropertyValue<String>("FactoringIBAN", ref factoringIBAN, value); }
        }
        string factoringIBAN;

        [Persistent("FactoringBIC"), Size(11)]
        public String FactoringBIC
        {
            get { return factoringBIC; }
            set { base.SetPropertyValue<String>("FactoringBIC", ref factoringBIC, value); }
        }
        string factoringBIC;

        [Persistent("IBAN1")]
        [Size(27)]
        public String IBAN1
        {
            get { return iBAN1; }
            set { base.SetPropertyValue("IBAN1", ref iBAN1, value); }
        }
        string iBAN1;

        [Persistent("BIC1")]
        [Size(11)]
        public String BIC1
        {
            get { return bIC1; }
            set { base.SetPropertyValue("BIC1", ref bIC1, value); }
        }
        string bIC1;

        [Persistent("IBAN2")]
        [Size(27)]
        public String IBAN2
        {
            get { return iBAN2; }
            set { base.SetPropertyValue("IBAN2", ref iBAN2, value); }
        }
        string iBAN2;

        [Persistent("BIC2")]
        [Size(11)]
        public String BIC2
        {
            get { return bIC2; }
            set { base.SetPropertyValue("BIC2", ref bIC2, value); }
        }
        string bIC2;

        /// <summary>
        /// Persisted without a value converter, unlike the enums above that go through
        /// EnumStringValueConverter.
        /// </summary>
        [Persistent("PocketColor")]
        public Enums.PocketColor PocketColor
        {
            get { return pocketColor; }
            set { base.SetPropertyValue("PocketColor", ref pocketColor, value); }
        }
        Enums.PocketColor pocketColor;
        
        /// <summary>
        /// Stored in a date-typed column, and required by BuildMetadata while an Agent is set.
        /// </summary>
        [Persistent("PredecessorExpiration")]
        [DbType("date")]
        public DateTime? PredecessorExpiration
        {
            get { return predecessorExpiration; }
            set { base.SetPropertyValue<Nullable<DateTime>>("PredecessorExpiration", ref predecessorExpiration, value); }
        }
        DateTime? predecessorExpiration;

        [Persistent("FirstAccount")]
        [DbType("date")]
        public DateTime? FirstAccount
        {
            get { return firstAccount; }
            set { base.SetPropertyValue<Nullable<DateTime>>("FirstAccount", ref firstAccount, value); }
        }
        DateTime? firstAccount;

        [Persistent("LastAccount")]
        [DbType("date")]
        public DateTime? LastAccount
        {
            get { return lastAccount; }
            set { base.SetPropertyValue<Nullable<DateTime>>("LastAccount", ref lastAccount, value); }
        }
        DateTime? lastAccount;

        /// <summary>
        /// Nine-character IK. Together with account type A, a non-empty value makes GetInfo return
        /// "A".
        /// </summary>
        [Persistent("DpscInstitutionNo")]
        [Size(9)]
        public String DpscInstitutionNo
        {
            get { return dpscInstitutionNo; }
            set { base.SetPropertyValue<String>("DpscInstitutionNo", ref dpscInstitutionNo, value); }
        }
        string dpscInstitutionNo;

        [Persistent("ExcludedCaseTypes")]
        [Size(100)]
        public String ExcludedCaseTypes
        {
            get { return excludedCaseTypes; }
            set { base.SetPropertyValue("ExcludedCaseTypes", ref excludedCaseTypes, value); }
        }
        string excludedCaseTypes;

        [Persistent("PocketMode")]
        public bool? UsePocketMode
        {
            get { return usePocketMode; }
            set { base.SetPropertyValue("UsePocketMode", ref usePocketMode, value); }
        }
        bool? usePocketMode;

        /// <summary>
        /// Source of every IInstitution and IAdresse value and of most IBetrieb members. The
        /// association is named, and XPO pairs it by that name with the collection on the Company
        /// side.
        /// </summary>
        [Association("_CompanyCollectionOfManagedCompanyPreferences")]
        public Company ManagingCompany
        {
            get { return managingCompany; }
            set { base.SetPropertyValue<Company>("ManagingCompany", ref managingCompany, value); }
        }
        Company managingCompany;

        /// <summary>
        /// Link to an Institution object, separate from DpscInstitutionNo, which holds the IK as
        /// text.
        /// </summary>
        [Association]
        public Institution DPSC
        {
            get { return dpsc; }
            set { base.SetPropertyValue<Institution>("DPSC", ref dpsc, value); }
        }
        Institution dpsc;

        /// <summary>
        /// A non-null Agent switches on the factoring, debit account, PredecessorExpiration and
        /// DPSC IK rules in BuildMetadata.
        /// </summary>
        [Association]
        public ReadOnlyInstitution Agent
        {
            get { return agent; }
            set { base.SetPropertyValue<ReadOnlyInstitution>("Agent", ref agent, value); }
        }
        ReadOnlyInstitution agent;

        /// <summary>
        /// Private association collection returned by GetCollection under its own property name,
        /// giving XPO the many side of the link.
        /// </summary>
        [Association]
        XPCollection<_Document> _Documents
        {
            get { return GetCollection<_Document>("_Documents"); }
        }

        [Association]
        XPCollection<IC._InsuranceInvoiceCase> _CompanyPreferencesOfCollection
        {
            get { return GetCollection<IC._InsuranceInvoiceCase>("_CompanyPreferencesOfCollection"); }
        }

        [Association("ICPrivateLinearCase-CompanyPrefs")]
        XPCollection<IC.PrivateLinearCase> _PrivateLinearCaseCompanyPreferencesOfCollection
        {
            get { return GetCollection<IC.PrivateLinearCase>("_PrivateLinearCaseCompanyPreferencesOfCollection"); }
        }

        /// <summary>
        /// Runs after XPO loads the object. A stored 0 in either counter is raised to 1, while a
        /// null counter stays null, since null == 0 is false.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (this.InvoiceNoCounter == 0)
            {
                this.InvoiceNoCounter = 1;
            }

            if (this.DocumentNoCounter == 0)
            {
                this.DocumentNoCounter = 1;
            }
        }

        /// <summary>
        /// Sets both counters to 1 after the base defaults, matching the value OnLoaded enforces
        /// for stored zeros.
        /// </summary>
        protected override void Default()
        {
            base.Default();
            this.InvoiceNoCounter = 1;
            this.DocumentNoCounter = 1;
        }

        /// <summary>
        /// Returns the next invoice number by incrementing the stored counter in its own UnitOfWork
        /// and committing at once. Example: a stored 41 becomes 42 and 42 is returned, while a
        /// stored 999999 wraps to 1. A null counter stays null through the addition and ends in the
        /// HasValue error below.
        /// </summary>
        public int GetNextInvoiceNo()
        {
            logger.Trace("GetNextInvoiceNo() : '{0}', InvoiceNoCounter: '{1}' ...", this.UOID, this.InvoiceNoCounter);
            // Per the UnlockInvoiceNo summary, UnLockRecord reports whether a lock was actually
            // lifted. This step therefore expects the caller to hold the lock from LockInvoiceNo;
            // otherwise the busy message is thrown before anything changes.
            ExceptionFactory.ThrowIf(!this.UnLockRecord(), "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte versuchen Sie es später noch einmal.");

            CompanyPreferences preferences = null;

            try
            {
                // A separate UnitOfWork on the same data layer reads the stored row instead of
                // this session's cached values, and its commit carries only the increment,
                // independent of unsaved changes on this instance.
                using (UnitOfWork uow = new UnitOfWork(this.Session.DataLayer))
                {
                    // Weil das Locking mit Hilfe von this.LockRecord(true) nicht funktioniert, wird die Record (aber auch nur 
                    // innerhalb der using-Klammern) per Aktion gelockt. Dies wird im folgenden Code genutzt.
                    preferences = uow.GetObjectByKey<CompanyPreferences>(this.UOID);
                    // The wrap keeps the counter within six digits, the width that the 000000
                    // patterns in GetInvoiceNoFormatted pad to.
                    if (preferences.InvoiceNoCounter == 999999)
                    {
                        preferences.InvoiceNoCounter = 1;
                    }
                    else
                    {
                        preferences.InvoiceNoCounter = preferences.InvoiceNoCounter + 1;
                    }
                    // Because the commit happens inside the try, a lock conflict during the write
                    // lands in the catch blocks below, and no number is returned when it fails.
                    uow.CommitChanges();
                }
            }
            catch (AdsException e)
            {
                // Wenn der Datensatz gerade gelocked ist wird die Exception (5035) geworfen!
                if (e.Number == 5035)
                {
                    ExceptionFactory.ThrowIf(true, "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte wiederholen Sie den Vorgang später noch einmal.");
                }
                else
                {
                    // Any other Advantage error number is rethrown unchanged, keeping its original
                    // stack.
                    throw;
                }
            }
            catch (DevExpress.Xpo.DB.Exceptions.SqlExecutionErrorException e)
            {
                // XPO can wrap the provider error. Only an inner exception whose type is exactly
                // AdsException is examined; subclasses and other inner errors are rethrown.
                if (e.InnerException != null && e.InnerException.GetType() == typeof(Advantage.Data.Provider.AdsException))
                {
                    if ((e.InnerException as AdsException).Number == 5035)
                    {
                        ExceptionFactory.ThrowIf(true, "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte wiederholen Sie den Vorgang später noch einmal.");
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }

            // Reload pulls the committed value into this instance. The number itself is taken
            // from the committed object, as a reload can already hold another caller's increment.
            this.Reload();

            ExceptionFactory.ThrowIf(!preferences.InvoiceNoCounter.HasValue, "Der Zähler für die Rechnungsnummer hat keinen gültigen Wert.");

            int result = preferences.InvoiceNoCounter.Value;
            // The log shows this instance's counter after Reload, which can differ from the
            // returned result when another caller has incremented in between.
            logger.Info("GetNextInvoiceNo() : '{0}', InvoiceNoCounter: '{1}'", this.UOID, this.InvoiceNoCounter);
            return result;
        }

        /// <summary>
        /// Same steps as GetNextInvoiceNo, applied to DocumentNoCounter, including the busy message
        /// about invoices and the wrap from 999999 to 1. Example: a stored 7 becomes 8 and 8 is
        /// returned.
        /// </summary>
        public int GetNextDocumentNo()
        {
            logger.Trace("GetNextDocumentNo() : '{0}', DocumentNoCounter: '{1}' ...", this.UOID, this.DocumentNoCounter);
            ExceptionFactory.ThrowIf(!this.UnLockRecord(), "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte versuchen Sie es später noch einmal.");

            CompanyPreferences preferences = null;

            try
            {
                using (UnitOfWork uow = new UnitOfWork(this.Session.DataLayer))
                {
                    // Weil das Locking mit Hilfe von this.LockRecord(true) nicht funktioniert, wird die Record (aber auch nur 
                    // innerhalb der using-Klammern) per Aktion gelockt. Dies wird im folgenden Code genutzt.
                    preferences = uow.GetObjectByKey<CompanyPreferences>(this.UOID);
                    if (preferences.DocumentNoCounter == 999999)
                    {
                        preferences.DocumentNoCounter = 1;
                    }
                    else
                    {
                        preferences.DocumentNoCounter = preferences.DocumentNoCounter + 1;
                    }
                    uow.CommitChanges();
                }
            }
            catch (AdsException e)
            {
                // Wenn der Datensatz gerade gelocked ist wird die Exception (5035) geworfen!
                if (e.Number == 5035)
                {
                    ExceptionFactory.ThrowIf(true, "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte wiederholen Sie den Vorgang später noch einmal.");
                }
                else
                {
                    throw;
                }
            }
            catch (DevExpress.Xpo.DB.Exceptions.SqlExecutionErrorException e)
            {
                // Same exact-type check on the wrapped provider error as in GetNextInvoiceNo.
                if (e.InnerException != null && e.InnerException.GetType() == typeof(Advantage.Data.Provider.AdsException))
                {
                    if ((e.InnerException as AdsException).Number == 5035)
                    {
                        ExceptionFactory.ThrowIf(true, "Ein anderer Arbeitsplatz erstellt gerade eine Rechnung. Bitte wiederholen Sie den Vorgang später noch einmal.");
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }

            // Reloaded, and the number taken from the committed object, as in GetNextInvoiceNo.
            this.Reload();

            ExceptionFactory.ThrowIf(!preferences.DocumentNoCounter.HasValue, "Der Zähler für die Dokumentenbelegnummer hat keinen gültigen Wert.");

            int result = preferences.DocumentNoCounter.Value;
            logger.Info("GetNextDocumentNo() : '{0}', DocumentNoCounter: '{1}'", this.UOID, this.DocumentNoCounter);
            return result;
        }

        /// <summary>
        /// Reads the current stored counter from a fresh UnitOfWork without changing it:
        /// DocumentNoCounter for CS_Employee invoices, InvoiceNoCounter otherwise. Called right
        /// after GetNextInvoiceNo, it yields the number just issued, unless another workplace has
        /// issued one since.
        /// </summary>
        public int GetInvoiceNoNumeric(Invoice invoice)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(invoice, "invoice");

            int result = 0;

            using (UnitOfWork uow = new UnitOfWork(this.Session.DataLayer))
            {
                CompanyPreferences preferences = uow.GetObjectByKey<CompanyPreferences>(this.UOID);
                logger.Trace("GetInvoiceNoNumeric: Invoice: '{0}', DocumentType: '{1}'", invoice, invoice.DocumentType);
                if (invoice.DocumentType == Enums.DocumentType.CS_Employee)
                {
                    // .Value throws InvalidOperationException when the stored counter is null.
                    result = preferences.DocumentNoCounter.Value;
                }
                else
                {
                    result = preferences.InvoiceNoCounter.Value;
                }
            }

            // Wichtig: hier muss die Rechnungsnummer des Abrechnungsdienstes genommen werden, da zwischen der Erstellung der 
            // Rechnung und dem Versenden der Rechnung an die Krankenkassen viel Zeit vergehen kann. Somit wäre 
            // obiger Zählerstand nicht mehr der aktuelle.
            if (invoice.IsInvoiceOfAbrechnungsdienst())
            {
                // Replaces the counter with the invoice's own UserKey. .Value throws when that key
                // is null.
                result = invoice.UserKey.Value;
            }

            logger.Trace("GetInvoiceNoNumeric() : '{0}', result: '{1}'", this.UOID, result);
            return result;
        }

        /// <summary>
        /// Builds the number as it appears in the tax field. Abrechnungsdienst invoices get Q, the
        /// Right(4) part of DebitAccount and the Right(5) part of the zero-padded UserKey; other
        /// invoices get the plain UserKey text.
        /// </summary>
        public string GetInvoiceNoAsTaxField(Invoice invoice, bool useAppendix)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(invoice, "invoice");

            string result = String.Empty;

            if (invoice.IsInvoiceOfAbrechnungsdienst())
            {
                ExceptionFactory.ThrowIf(String.IsNullOrEmpty(this.DebitAccount), "Der Wert für die Kundennummer ist leer.");
                // PadLeft brings the key to ten characters before Right(5) is applied; for
                // example, UserKey 1234 becomes 0000001234. A null key formats as an empty string
                // and pads to ten zeros.
                string userKey = invoice.UserKey.ToString().PadLeft(10, '0');
                userKey = userKey.Right(5);
                result = String.Format("Q{0}{1}", this.DebitAccount.Right(4), userKey);
            }
            else
            {
                // A null UserKey formats to an empty string, which leaves result empty and skips
                // the appendix below.
                result = String.Format("{0}", invoice.UserKey);
            }

            // The appendix is only added when a number was produced. The result then ends in ":0".
            if (!String.IsNullOrEmpty(result) && useAppendix)
            {
                result = String.Format("{0}:{1}", result, "0");
            }

            return result;
        }

        /// <summary>
        /// Ermittelt die Rechnungsnummer, die auf dem Originaldokument erscheinen soll, auf Basis der Formateinstellungen der 
        /// Praxis.
        /// </summary>
        /// <param name="invoice">Die Rechnung, für die die Nummer ermittelt wird.</param>
        /// <returns>Die ggf. formatierte Rechnungsnummer.</returns>
        public string GetInvoiceNoFormatted(Invoice invoice)
        {
            // Chooses between four sources. Abrechnungsdienst invoices return the tax-field number
            // without an appendix before any counter is read. Other invoices use the mask, else
            // the format enum text, else plain six-digit padding.
            ExceptionFactory.ThrowIfArgumentIsNull(invoice, "invoice");

            if (invoice.IsInvoiceOfAbrechnungsdienst())
            {
                return GetInvoiceNoAsTaxField(invoice, false);
            }

            string result = String.Empty;
            // Reads the stored counter through GetInvoiceNoNumeric. The Abrechnungsdienst override
            // there cannot apply here, because those invoices already returned above.
            int counter = this.GetInvoiceNoNumeric(invoice);

            logger.Trace("GetInvoiceNoFormatted: Invoice: '{0}', DocumentType: '{1}'", invoice, invoice.DocumentType);

            string format = String.Empty;
            // CS_Employee invoices use the document mask and format; every other type uses the
            // invoice mask and format.
            if (invoice.DocumentType == Enums.DocumentType.CS_Employee)
            {
                if (!String.IsNullOrEmpty(this.DocumentNoMask))
                {
                    format = this.DocumentNoMask;
                }
                else
                {
                    format = this.DocumentNoFormat.GetEnumValue();
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(this.InvoiceNoMask))
                {
                    format = this.InvoiceNoMask;
                }
                else
                {
                    format = this.InvoiceNoFormat.GetEnumValue();
                }
            }

            if (!String.IsNullOrEmpty(format))
            {
                // Maps %C, %# and %Y, ignoring case, onto placeholders for the company's trimmed
                // UserKey, the counter padded to six digits and the current year. Example: mask
                // %C-%# with company key AB and counter 42 gives AB-000042.
                result = format.ReplaceAll(new[] { "%C", "%#", "%Y" }, new[] { "{0}", "{1:000000}", "{2}" }, StringComparison.OrdinalIgnoreCase);

                // Formatierung der Rückgabe
                result = String.Format(result, this.Company.UserKey.Trim(), counter, DateTime.Now.Year);
            }

            // Covers an empty format, or a mask that formats to nothing, by returning the counter
            // padded to six digits; for example, 42 becomes 000042.
            if (String.IsNullOrEmpty(result))
            {
                result = String.Format("{0:000000}", counter);
            }

            return result;
        }

        /// <summary>
        /// Versucht, den Datensatz für die Vergabe der Rechnungsnummer zu sperren.
        /// </summary>
        /// <param name="isAbrechnungsdienst">Ist hier true, wird keine Sperre benötigt.</param>
        /// <returns>True, wenn der Lock jetzt besteht.</returns>
        public bool LockInvoiceNo(bool isAbrechnungsdienst)
        {
            bool result = false;

            // Abrechnungsdienst numbering needs no lock, so true is returned at once, without
            // touching the record and without logging.
            if (isAbrechnungsdienst)
            {
                return true;
            }

            // Wenn der Lock noch nicht erzielt wurde, wird bis zu 8 weitere Male versucht, den Lock zu erzielen.
            int count = 8;
            // The assignment inside the condition keeps the last LockRecord outcome in result.
            // Attempts run at count 8 down to 0, so LockRecord is called at most nine times, with
            // eight 250 ms pauses, about two seconds of waiting before false is returned.
            while (!(result = this.LockRecord(false)))
            {
                if (count == 0)
                {
                    break;
                }
                count--;
                // Zwischen den Versuchen wird jeweils 250ms gewartet.
                Thread.Sleep(250);
            }

            // Logged at Info level for both success and failure, together with both counters.
            logger.Info("LockInvoiceNo() : '{0}', InvoiceNoCounter: '{1}', DocumentNoCounter: '{2}', Result: '{3}'", this.UOID, this.InvoiceNoCounter, this.DocumentNoCounter, result);
            return result;
        }

        /// <summary>
        /// Hebt den Lock für die Vergabe der Rechnungsnummer auf.
        /// </summary>
        /// <returns>True, wenn der Lock tatsächlich aufgehoben wurde.</returns>
        public bool UnlockInvoiceNo()
        {
            // This is the same UnLockRecord call that GetNextInvoiceNo and GetNextDocumentNo make
            // at their start.
            return this.UnLockRecord();
        }
    }
}
