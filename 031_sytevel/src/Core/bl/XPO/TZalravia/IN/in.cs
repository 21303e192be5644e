/*
 * Declares the XPO-persisted classes behind financial documents and their settings, plus one
 * non-persistent helper that fills in missing cash boxes. Document headers, layouts, payment terms
 * and pockets each have an abstract base with its own table, and the concrete subclasses use
 * ParentTable inheritance, so their rows live in the nearest base table. Documents point to their
 * layouts, company, parties and follow-up reminder through associations. Each association also has
 * an inverse collection on the other class, often private, that lets XPO pair the two ends.
 * Property setters go through SetPropertyValue, so XPO sees each change and the session saves it
 * on commit.
 */
using sytevel.Core.bl.XPO.TZalravia.DB;
using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.Xpo;
using System.Drawing;
using DevExpress.Data.Filtering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace sytevel.Core.bl.XPO.TZalravia.IN 
{
    /// <summary>
    /// Kostenübernahmeanfrageeinstellungen
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "543")]
    public class CoPaymentDemandPreferences : _Layout
    {
        /// <summary>
        /// Declares no members of its own, so with ParentTable mapping all of its data sits in the
        /// columns inherited from _Layout and _Preferences.
        /// </summary>
        public CoPaymentDemandPreferences(Session session) : base(session) { }
    }
    
    /// <summary>
   /// Honorarvereinbarungen 
   /// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "544")]
    public class FeeAgreementPreferences : _Layout
    {
        /// <summary>
        /// Like the other layout subclasses here, it adds nothing but a type and its own ClassID on
        /// top of _Layout.
        /// </summary>
        public FeeAgreementPreferences(Session session) : base(session) { }
    }

    /// <summary>
    /// Rechnungsvorschauprotokoll
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "6321")]
    public class InvoiceLayout : _Layout
    {
        /// <summary>
        /// Stored in the shared _Preferences table through _Layout, like every layout class in this
        /// namespace.
        /// </summary>
        public InvoiceLayout(Session session) : base(session) { }

        /// <summary>
        /// Returns true only when two checks both pass: the layout's DocumentType is one of six
        /// listed members, and its Company answers IsCompanyOfAbrechnungsdienst with true. For
        /// example, a layout of type NONE whose Company is null gives false, and so does any listed
        /// type whose company answers false.
        /// </summary>
        public bool IsLayoutOfAbrechnungsdienst()
        {
            bool ret = false;

            // The type filter runs first, so the company method is called only for these six
            // document types; any other type returns false without touching Company.
            if (DocumentType == Enumerations.DocumentType.II_302T ||
                DocumentType == Enumerations.DocumentType.II_302E ||
                DocumentType == Enumerations.DocumentType.II_302E_EXT ||
                DocumentType == Enumerations.DocumentType.AI_Normal ||
                DocumentType == Enumerations.DocumentType.NONE ||
                DocumentType == Enumerations.DocumentType.PI_SimpleTransit)
            {
                // Guards layouts that have no company. Without this check they would throw instead
                // of returning false.
                if (Company != null)
                {
                    ret = Company.IsCompanyOfAbrechnungsdienst();
                }
            }

            return ret;
        }
    }
    
    /// <summary>
    /// Cash box for invoices
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "65")]
    public class Pocket : _Pocket
    {
        /// <summary>
        /// Backing field for the Company association, written only through SetPropertyValue.
        /// </summary>
        private Company company;

        public Pocket(Session session) : base(session) { }

        /// <summary>
        /// The string passed to GetCollection must match the property name. Renaming the property
        /// without changing the string breaks the association lookup.
        /// </summary>
        [Association]
        public XPCollection<_InvoiceCase> Cases
        {
            get { return GetCollection<_InvoiceCase>("Cases"); }
        }

        /// <summary>
        /// Same rule as Cases: the name string has to stay equal to the property name.
        /// </summary>
        [Association]
        public XPCollection<Invoice> Invoices
        {
            get { return GetCollection<Invoice>("Invoices"); }
        }

        /// <summary>
        /// The single-object end of a one-to-many link from Company. NewPocketAssistant sets it on
        /// each new pocket and matches on it when checking for existing ones.
        /// </summary>
        [Association]
        public Company Company 
        {
            get { return company; }
            set { SetPropertyValue<Company>("Company", ref company, value); }
        }
    }

    /// <summary>
    /// Dialogsteuerung zur Neuerstellung von Kassen
    /// </summary>
    [NonPersistent]
    public class NewPocketAssistant : NonPersistentEntity
    {
        /// <summary>
        /// In spite of its name, Execute treats this as the highest pocket number, inclusive, not
        /// as a count. With FirstPocketNo 3 and NumberOfPockets 5, numbers 3, 4 and 5 are checked,
        /// which is three pockets.
        /// </summary>
        private int numberOfPockets;

        /// <summary>
        /// First number checked for each company. If it is greater than NumberOfPockets, Execute
        /// creates nothing.
        /// </summary>
        private int firstPocketNo;

        /// <summary>
        /// Optional filter. When it is null, Execute handles every company in the session.
        /// </summary>
        private Company company;

        public NewPocketAssistant(Session session) : base(session) { }

        [NonPersistent]
        public int NumberOfPockets 
        {
            get { return numberOfPockets; }
            set { SetPropertyValue<int>("NumberOfPockets", ref numberOfPockets, value); }
        }

        [NonPersistent]
        public int FirstPocketNo 
        {
            get { return firstPocketNo; }
            set { SetPropertyValue<int>("FirstPocketNo", ref firstPocketNo, value); }
        }

        [NonPersistent]
        public Company Company 
        {
            get { return company; }
            set { SetPropertyValue<Company>("Company", ref company, value); }
        }

        /// <summary>
        /// Walks every company in the session and keeps the ones that match the filter. For each,
        /// it tries the numbers FirstPocketNo through NumberOfPockets and creates a Pocket for
        /// every number that company has no pocket for yet. Nothing is committed here: the new
        /// pockets sit in the session until the caller saves it.
        /// </summary>
        public void Execute()
        {
            // The query object is built once and reused. Each FirstOrDefault below runs its own
            // lookup against it.
            XPQuery<Pocket> pockets = new XPQuery<Pocket>(this.Session);

            int pocketNo;
            // The loop variable has the same name as the field, company. Inside the loop, Company
            // (capitalised) is the user's filter and company is the candidate.
            foreach (Company company in new XPQuery<Company>(this.Session))
            {
                // A null filter lets every company through. Otherwise only the company equal to
                // the filter gets pockets.
                if (Company == null || Company.Equals(company))
                {
                    // Reset for each company, so every company is checked over the same number
                    // range.
                    pocketNo = this.FirstPocketNo;
                    while (pocketNo <= this.NumberOfPockets)
                    {
                        // Skips numbers that already have a pocket for this company. That makes
                        // rerunning over an existing range harmless, and the numbers visited in
                        // one pass are distinct anyway.
                        if ((from p in pockets where p.Company == company && p.UserKey == pocketNo select p).FirstOrDefault() == null)
                        {
                            // Constructed in the same session, so the pocket is saved together
                            // with whatever else the caller commits.
                            Pocket aPocket = new Pocket(this.Session);
                            aPocket.UserKey = pocketNo;
                            aPocket.Company = company;
                        }
                        // Once this passes NumberOfPockets the while loop ends. For example, with
                        // a range from 1 to 1, exactly one number is checked.
                        pocketNo = pocketNo + 1;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Klasse für Mahnungsbeleg
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "662")]
    public class Reminder : _Document
    {
        /// <summary>
        /// The invoice this reminder belongs to, the single end of an association from Invoice.
        /// </summary>
        private Invoice invoice;
        /// <summary>
        /// The document this reminder follows. Its named association pairs with
        /// _Document._PredeccessorOfCollection, so one document can be the predecessor of many
        /// reminders.
        /// </summary>
        private _Document predeccessor;

		public Reminder(Session session) : base(session) { }

        [Association]
        public Invoice Invoice
        {
            get
            {
                return invoice;
            }
            set
            {
                SetPropertyValue<Invoice>("Invoice", ref invoice, value);
            }
        }

        [Association("INDocument_Predeccessor")]
        public _Document Predeccessor
        {
            get
            {
                return predeccessor;
            }
            set
            {
                SetPropertyValue<_Document>("Predeccessor", ref predeccessor, value);
            }
        }

        /// <summary>
        /// A private inverse of _Document.Successor, through the association INDocument_Successor.
        /// It gathers every document whose Successor points to this reminder. It has no public
        /// access and exists so that XPO can pair the two ends.
        /// </summary>
        [Association("INDocument_Successor")]
        XPCollection<_Document> _SuccessorOfCollection
        {
            get { return GetCollection<_Document>("_SuccessorOfCollection"); }
        }
    }

    /// <summary>
    /// Mahnungsvorschauprotokoll
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "6322")]
    public class ReminderLayout : _Layout
    {
        /// <summary>
        /// Adds no persistent members, so it is stored entirely through the inherited layout
        /// columns.
        /// </summary>
        public ReminderLayout(Session session) : base(session) { }
    }
    
    /// <summary>
    /// Gutschriftsvorschauprotokoll
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "6323")]
    public class RemittanceLayout : _Layout
    {
        /// <summary>
        /// Like ReminderLayout, it differs from the other layouts only in type and ClassID.
        /// </summary>
        public RemittanceLayout(Session session) : base(session) { }
    }

    
    /// <summary>
    /// An invoice subtype with no extra fields. ParentTable mapping keeps its rows in the table
    /// Invoice itself maps to.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "6611")]
    public class SalaryInvoice : Invoice
    {
        public SalaryInvoice(Session session) : base(session) { }
    }

    /// <summary>
 /// Zahlungsbedingungen
 /// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "633")]
    public class Terms : _Preferences
	{
        /// <summary>
        /// Stored in a column sized to 10 characters.
        /// </summary>
        private string userKey;

        /// <summary>
        /// Nullable, so an unset value (null) is kept apart from an explicit false.
        /// </summary>
        private bool? isDefaultTerms;

        /// <summary>
        /// Nullable like every numeric setting here, so "not configured" differs from zero.
        /// </summary>
        private int? duePeriod;

        /// <summary>
        /// First of four parallel sets, one for each numbered step. The period, overdue charge and
        /// interest rate that share a suffix belong together, so a change to one set usually means
        /// changing the other three the same way.
        /// </summary>
        private int? reminderPeriod1;

        private int? reminderPeriod2;

        private int? reminderPeriod3;

        private int? reminderPeriod4;

        /// <summary>
        /// Charges use decimal, while the interest rates further down use double.
        /// </summary>
        private decimal? overdueCharge1;

        private decimal? overdueCharge2;

        private decimal? overdueCharge3;

        private decimal? overdueCharge4;

        /// <summary>
        /// Stored as double?, unlike the decimal charges, so rate arithmetic follows floating-point
        /// rules.
        /// </summary>
        private double? interestRate1;

        private double? interestRate2;

        private double? interestRate3;

        private double? interestRate4;

        /// <summary>
        /// Not nullable. A new Terms object starts with the enum's default value until this is set.
        /// </summary>
        private Enumerations.InvoiceIntervall invoiceIntervall;

		public Terms(Session session) : base(session){}

        [Persistent("UserKey"), Size(10)]
        public string UserKey
        {
            get
            {
                return userKey;
            }
            set
            {
                // SetPropertyValue compares with the old value and raises change notification, so
                // setting the same key again does not mark the object as modified.
                SetPropertyValue<string>("UserKey", ref userKey, value);
            }
        }

        /// <summary>
        /// The property name IsDefaultTerms maps to the column DefaultTerms. Criteria written in
        /// XPO use the property name, while raw SQL uses the column name.
        /// </summary>
        [Persistent("DefaultTerms")]
        public bool? IsDefaultTerms
        {
            get
            {
                return isDefaultTerms;
            }
            set
            {
                SetPropertyValue<bool?>("IsDefaultTerms", ref isDefaultTerms, value);
            }
        }

        [Persistent("DuePeriod")]
        public int? DuePeriod
        {
            get
            {
                return duePeriod;
            }
            set
            {
                SetPropertyValue<int?>("DuePeriod", ref duePeriod, value);
            }
        }

        [Persistent("ReminderPeriod1")]
        public int? ReminderPeriod1
        {
            get
            {
                return reminderPeriod1;
            }
            set
            {
                SetPropertyValue<int?>("ReminderPeriod1", ref reminderPeriod1, value);
            }
        }

        [Persistent("ReminderPeriod2")]
        public int? ReminderPeriod2
        {
            get
            {
                return reminderPeriod2;
            }
            set
            {
                SetPropertyValue<int?>("ReminderPeriod2", ref reminderPeriod2, value);
            }
        }

        [Persistent("ReminderPeriod3")]
        public int? ReminderPeriod3
        {
            get
            {
                return reminderPeriod3;
            }
            set
            {
                SetPropertyValue<int?>("ReminderPeriod3", ref reminderPeriod3, value);
            }
        }

        [Persistent("ReminderPeriod4")]
        public int? ReminderPeriod4
        {
            get
            {
                return reminderPeriod4;
            }
            set
            {
                SetPropertyValue<int?>("ReminderPeriod4", ref reminderPeriod4, value);
            }
        }

        [Persistent("OverdueCharge1")]
        public decimal? OverdueCharge1
        {
            get
            {
                return overdueCharge1;
            }
            set
            {
                SetPropertyValue<decimal?>("OverdueCharge1", ref overdueCharge1, value);
            }
        }

        [Persistent("OverdueCharge2")]
        public decimal? OverdueCharge2
        {
            get
            {
                return overdueCharge2;
            }
            set
            {
                SetPropertyValue<decimal?>("OverdueCharge2", ref overdueCharge2, value);
            }
        }

        [Persistent("OverdueCharge3")]
        public decimal? OverdueCharge3
        {
            get
            {
                return overdueCharge3;
            }
            set
            {
                SetPropertyValue<decimal?>("OverdueCharge3", ref overdueCharge3, value);
            }
        }

        [Persistent("OverdueCharge4")]
        public decimal? OverdueCharge4
        {
            get
            {
                return overdueCharge4;
            }
            set
            {
                SetPropertyValue<decimal?>("OverdueCharge4", ref overdueCharge4, value);
            }
        }

        [Persistent("InterestRate1")]
        public double? InterestRate1
        {
            get
            {
                return interestRate1;
            }
            set
            {
                SetPropertyValue<double?>("InterestRate1", ref interestRate1, value);
            }
        }

        [Persistent("InterestRate2")]
        public double? InterestRate2
        {
            get
            {
                return interestRate2;
            }
            set
            {
                SetPropertyValue<double?>("InterestRate2", ref interestRate2, value);
            }
        }

        [Persistent("InterestRate3")]
        public double? InterestRate3
        {
            get
            {
                return interestRate3;
            }
            set
            {
                SetPropertyValue<double?>("InterestRate3", ref interestRate3, value);
            }
        }

        [Persistent("InterestRate4")]
        public double? InterestRate4
        {
            get
            {
                return interestRate4;
            }
            set
            {
                SetPropertyValue<double?>("InterestRate4", ref interestRate4, value);
            }
        }

        [Persistent("InvoiceIntervall")]
        public Enumerations.InvoiceIntervall InvoiceIntervall
        {
            get
            {
                return invoiceIntervall;
            }
            set
            {
                SetPropertyValue<Enumerations.InvoiceIntervall>("InvoiceIntervall", ref invoiceIntervall, value);
            }
        }

        /// <summary>
        /// abhängige Layouts
		/// </summary>
        [Association, DBSet("LAYOUTSET")]
        public XPCollection<_Layout> Layouts
        {
            // The collection end of _Layout.Terms. It holds every layout whose Terms property
            // points to this object, because Terms and layouts share the _Preferences table.
            get
            {
                return GetCollection<_Layout>("Layouts");
            }
        }

        /// <summary>
        /// A private inverse end for AI.AccountingRecord objects that reference these terms. It is
        /// not reachable from outside and exists so the association has both of its ends.
        /// </summary>
        [Association]
        XPCollection<AI.AccountingRecord> _TermsCollectionOfAIAccountingRecords
        {
            get
            {
                return GetCollection<AI.AccountingRecord>("_TermsCollectionOfAIAccountingRecords");
            }
        }
    }

    /// <summary>
	/// Kopfdatensatz von Finanzbelegen
	/// </summary>
	[PersistentAttribute("INMAIN")]
	[DBObjectType(ClassID="66")]
	public abstract class _Document : DBEntity
	{
		/// <summary>
		/// Every document field below is written only through its property's SetPropertyValue call.
		/// </summary>
		private Enumerations.Flowstate flowState;
		private DateTime? creationDate;
		private Enumerations.DocumentType documentType;
		private decimal? balance;
        private decimal? overdueCharge;
		/// <summary>
		/// Together with CreationDate and CancelDate, this maps to a date-only column.
		/// </summary>
		private DateTime? dueDate;
		private string invoiceNo;
		private DateTime? cancelDate;
		private Enumerations.PrintRemittance printRemittance;
		private string caseCurrency;
		private string description;
		private int? reminderLevel;
		private string caseType;
		/// <summary>
		/// Both layouts are of type _Layout, so each uses a separately named association.
		/// INDocument_LayoutPrefs pairs with _Layout._LayoutOfCollection, and
		/// INDocument_RemittanceLayoutPrefs pairs with _Layout._RemittanceLayoutOfCollection.
		/// </summary>
		private _Layout layoutPrefs, remittanceLayoutPrefs;
		private _NoName payMaster;
        private Company company;
		private CompanyPreferences companyPrefs;
		/// <summary>
		/// Both parties are of type _NoName. The association names INDocument_Receivers and
		/// INDocument_Senders keep the two links apart.
		/// </summary>
		private _NoName receiver, sender;
		/// <summary>
		/// The follow-up reminder. Its association INDocument_Successor pairs with
		/// Reminder._SuccessorOfCollection.
		/// </summary>
		private Reminder successor;
        [DBSet("PAYMENTS")]
        protected string paymentsSetDummy = string.Empty;

        /// <summary>
        /// An abstract base mapped to the table INMAIN. Reminder uses ParentTable mapping and so is
        /// stored in that table too.
        /// </summary>
        public _Document(Session session) : base(session) { }

		/// <summary>
		/// Flußstatus
		/// </summary>
		[PersistentAttribute("FlowState")]
		public Enumerations.Flowstate FlowState 
		{
			get 	
			{ 
				return flowState; 
			}
			set 
			{ 
				SetPropertyValue<Enumerations.Flowstate>("FlowState", ref flowState, value); 
			}
		}


		/// <summary>
		/// Rechnungsdatum
		/// </summary>
		[PersistentAttribute("CreationDate"), DbType("date")]
		public DateTime? CreationDate 
		{
			// DbType("date") asks for a date-only column, so a time of day set here is not
			// expected to survive saving and reloading.
			get 	
			{ 
				return creationDate; 
			}
			set 
			{ 
				SetPropertyValue<DateTime?>("CreationDate", ref creationDate, value); 
			}
		}


		/// <summary>
		/// Belegart
		/// </summary>
		[PersistentAttribute("DocumentType"), ValueConverter(typeof(EnumStringValueConverter<Enumerations.DocumentType>)), Size(2)]
		public Enumerations.DocumentType DocumentType 
		{
			// The converter and Size(2) are the same as on _Layout.DocumentType, so documents and
			// layouts store this enum in the same form.
			get 	
			{ 
				return documentType; 
			}
			set 
			{ 
				SetPropertyValue<Enumerations.DocumentType>("DocumentType", ref documentType, value); 
			}
		}


		/// <summary>
		/// Gesamtbetrag
		/// </summary>
		[PersistentAttribute("Balance")]
		public decimal? Balance 
		{
			// Nullable, so a document with no total yet differs from one with a total of zero.
			get 	
			{ 
				return balance; 
			}
			set 
			{ 
				SetPropertyValue<decimal?>("Balance", ref balance, value); 
			}
		}

        /// <summary>
        /// Mahnverfahrenkosten
        /// </summary>
        [PersistentAttribute("OverdueCharge")]
        public decimal? OverdueCharge
        {
            get
            {
                return overdueCharge;
            }
            set
            {
                SetPropertyValue<decimal?>("OverdueCharge", ref overdueCharge, value);
            }
        }

		/// <summary>
		/// Zahlungsziel
		/// </summary>
		[PersistentAttribute("DueDate"), DbType("date")]
		public DateTime? DueDate 
		{
			get 	
			{ 
				return dueDate; 
			}
			set 
			{ 
				SetPropertyValue<DateTime?>("DueDate", ref dueDate, value); 
			}
		}


		/// <summary>
		/// Belegnummer
		/// </summary>
		[PersistentAttribute("InvoiceNo"), Size(20)]
		public string InvoiceNo 
		{
			// Stored in a column sized to 20 characters.
			get 	
			{ 
				return invoiceNo; 
			}
			set 
			{ 
				SetPropertyValue<string>("InvoiceNo", ref invoiceNo, value); 
			}
		}


		/// <summary>
		/// Datum der Stornierung
		/// </summary>
		[PersistentAttribute("CancelDate"), DbType("date")]
		public DateTime? CancelDate 
		{
			get 	
			{ 
				return cancelDate; 
			}
			set 
			{ 
				SetPropertyValue<DateTime?>("CancelDate", ref cancelDate, value); 
			}
		}


		/// <summary>
		/// Beleg so ausdrucken
		/// </summary>
		[PersistentAttribute("PrintRemittance")]
		public Enumerations.PrintRemittance PrintRemittance 
		{
			get 	
			{ 
				return printRemittance; 
			}
			set 
			{ 
				SetPropertyValue<Enumerations.PrintRemittance>("PrintRemittance", ref printRemittance, value); 
			}
		}


		/// <summary>
		/// Währung
		/// </summary>
		[PersistentAttribute("CaseCurrency"), Size(3)]
		public string CaseCurrency 
		{
			// A currency code column sized to three characters.
			get 	
			{ 
				return caseCurrency; 
			}
			set 
			{ 
				SetPropertyValue<string>("CaseCurrency", ref caseCurrency, value); 
			}
		}


		/// <summary>
		/// Notizen zum Beleg
		/// </summary>
		[PersistentAttribute("Description"), Size(50)]
		public string Description 
		{
			get 	
			{ 
				return description; 
			}
			set 
			{ 
				SetPropertyValue<string>("Description", ref description, value); 
			}
		}


		/// <summary>
		/// aktuelle Mahnstufe
		/// </summary>
		[PersistentAttribute("ReminderLevel")]
		public int? ReminderLevel 
		{
			// Nullable, so "no level reached" is null rather than zero.
			get 	
			{ 
				return reminderLevel; 
			}
			set 
			{ 
				SetPropertyValue<int?>("ReminderLevel", ref reminderLevel, value); 
			}
		}


		/// <summary>
		/// Vorgangsart der Abrechnung
		/// </summary>
		[PersistentAttribute("CaseType"), Size(8)]
		public string CaseType 
		{
			// A column sized to eight characters.
			get 	{ return caseType; }
			
			set 	
			{ 
				SetPropertyValue<string>("CaseType", ref caseType, value); 
			}
		}


		#region associations

		/// <summary>
		/// The document's main layout. The name string must match the one on
		/// _Layout._LayoutOfCollection.
		/// </summary>
		[Association("INDocument_LayoutPrefs")]
		public _Layout LayoutPrefs 
		{
			get 	
			{ 
				return layoutPrefs; 
			}
			set 
			{ 
				SetPropertyValue<_Layout>("LayoutPrefs", ref layoutPrefs, value);
			}
		}


		/// <summary>
		/// The layout used for the remittance. It must keep the same association name as
		/// _Layout._RemittanceLayoutOfCollection.
		/// </summary>
		[Association("INDocument_RemittanceLayoutPrefs")]
		public _Layout RemittanceLayoutPrefs 
		{
			get 	
			{ 
				return remittanceLayoutPrefs; 
			}
			set 
			{ 
				SetPropertyValue<_Layout>("RemittanceLayoutPrefs", ref remittanceLayoutPrefs, value);
			}
		}


		/// <summary>
		/// An unnamed association, unlike Receiver and Sender, which point to the same type but use
		/// names.
		/// </summary>
		[Association]
        public _NoName PayMaster 
		{
			get 	
			{ 
				return payMaster; 
			}
			set 
			{ 
				SetPropertyValue<_NoName>("PayMaster", ref payMaster, value);
			}
		}

        /// <summary>
        /// The company of this document, separate from the Company that layouts and preferences
        /// inherit from _Preferences.
        /// </summary>
        [Association]
		public Company Company 
		{
			get 	
			{ 
				return company; 
			}
			set 
			{ 
				SetPropertyValue<Company>("Company", ref company, value);
			}
		}


		[Association]
		public CompanyPreferences CompanyPrefs 
		{
			get 	
			{ 
				return companyPrefs; 
			}
			set 
			{ 
				SetPropertyValue<CompanyPreferences>("CompanyPrefs", ref companyPrefs, value);
			}
		}


		[Association("INDocument_Receivers")]
		public _NoName Receiver 
		{
			get 	
			{ 
				return receiver; 
			}
			set 
			{ 
				SetPropertyValue<_NoName>("Receiver", ref receiver, value);
			}
		}


		[Association("INDocument_Senders")]
		public _NoName Sender 
		{
			get 	
			{ 
				return sender; 
			}
			set 
			{ 
				SetPropertyValue<_NoName>("Sender", ref sender, value);
			}
		}


		/// <summary>
		/// Set on the earlier document to point to the reminder that follows it. Its inverse is the
		/// private collection on Reminder.
		/// </summary>
		[Association("INDocument_Successor")]
		public Reminder Successor 
		{
			get 	
			{ 
				return successor; 
			}
			set 
			{ 
				SetPropertyValue<Reminder>("Successor", ref successor, value);
			}
		}


        #endregion
        #region unterdrückte associations

        /// <summary>
        /// A private inverse of Reminder.Predeccessor that lists the reminders following this
        /// document. Keep the name string equal to the one on Reminder.
        /// </summary>
        [Association("INDocument_Predeccessor")]
        XPCollection<Reminder> _PredeccessorOfCollection
        {
            get { return GetCollection<Reminder>("_PredeccessorOfCollection"); }
        }

        #endregion
	}


    /// <summary>
    /// Layout für Beleg
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "632")]
    public abstract class _Layout : _Preferences
    {
        private string headerText;

        private string footerText;

        private bool? useLogo;

        private Enumerations.DocumentType documentType;

        private Enumerations.HeaderPrintLevel headerPrintLevel;

        private string revenueAccountNo;

        private Enumerations.PrintRemittance printRemittance;

        private bool? useBanner;

        private Terms terms;

        /// <summary>
        /// An abstract base with ParentTable mapping, so every layout subclass is stored in the
        /// INPREF table of _Preferences alongside Terms.
        /// </summary>
        public _Layout(Session session) : base(session) { }

        [Persistent("HeaderText")]
        public string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                SetPropertyValue<string>("HeaderText", ref headerText, value);
            }
        }

        [Persistent("FooterText")]
        public string FooterText
        {
            get
            {
                return footerText;
            }
            set
            {
                SetPropertyValue<string>("FooterText", ref footerText, value);
            }
        }

        [Persistent("UseLogo")]
        public bool? UseLogo
        {
            get
            {
                return useLogo;
            }
            set
            {
                SetPropertyValue<bool?>("UseLogo", ref useLogo, value);
            }
        }

        /// <summary>
        /// InvoiceLayout.IsLayoutOfAbrechnungsdienst reads this value, so changing the enum members
        /// it compares affects that method.
        /// </summary>
        [Persistent("DocumentType"), ValueConverter(typeof(EnumStringValueConverter<Enumerations.DocumentType>)), Size(2)]
        public Enumerations.DocumentType DocumentType
        {
            get
            {
                return documentType;
            }
            set
            {
                SetPropertyValue<Enumerations.DocumentType>("DocumentType", ref documentType, value);
            }
        }

        [Persistent("HeaderPrintLevel")]
        public Enumerations.HeaderPrintLevel HeaderPrintLevel
        {
            get
            {
                return headerPrintLevel;
            }
            set
            {
                SetPropertyValue<Enumerations.HeaderPrintLevel>("HeaderPrintLevel", ref headerPrintLevel, value);
            }
        }

        [Persistent("RevenueAccountNo"), Size(10)]
        public string RevenueAccountNo
        {
            get
            {
                return revenueAccountNo;
            }
            set
            {
                SetPropertyValue<string>("RevenueAccountNo", ref revenueAccountNo, value);
            }
        }

        [Persistent("PrintRemittance")]
        public Enumerations.PrintRemittance PrintRemittance
        {
            get
            {
                return printRemittance;
            }
            set
            {
                SetPropertyValue<Enumerations.PrintRemittance>("PrintRemittance", ref printRemittance, value);
            }
        }

        [Persistent("UseBanner")]
        public bool? UseBanner
        {
            get
            {
                return useBanner;
            }
            set
            {
                SetPropertyValue<bool?>("UseBanner", ref useBanner, value);
            }
        }

        /// <summary>
        /// The single end of Terms.Layouts. Setting it moves the layout into that Terms object's
        /// Layouts collection.
        /// </summary>
        [Association]
        public Terms Terms
        {
            get
            {
                return terms;
            }
            set
            {
                SetPropertyValue<Terms>("Terms", ref terms, value);
            }
        }

        /// <summary>
        /// The inverse of _Document.LayoutPrefs: the documents that use this layout as their main
        /// layout.
        /// </summary>
        [Association("INDocument_LayoutPrefs")]
        XPCollection<_Document> _LayoutOfCollection
        {
            get { return GetCollection<_Document>("_LayoutOfCollection"); }
        }

        /// <summary>
        /// The inverse of _Document.RemittanceLayoutPrefs.
        /// </summary>
        [Association("INDocument_RemittanceLayoutPrefs")]
        XPCollection<_Document> _RemittanceLayoutOfCollection
        {
            get { return GetCollection<_Document>("_RemittanceLayoutOfCollection"); }
        }

        /// <summary>
        /// The inverse of an association named INInvoice_ReminderLayoutPrefs that lives on Invoice.
        /// The name must match there.
        /// </summary>
        [Association("INInvoice_ReminderLayoutPrefs")]
        XPCollection<Invoice> _ReminderLayoutOfCollection
        {
            get { return GetCollection<Invoice>("_ReminderLayoutOfCollection"); }
        }
    }

    /// <summary>
    /// Cash box for invoices
    /// </summary>
    [PersistentAttribute("INPOCKET")]
    [DBObjectType(ClassID = "65")]
    public abstract class _Pocket : DBEntity
    {
        /// <summary>
        /// Nullable. A pocket whose key is null never matches the number comparison in
        /// NewPocketAssistant.Execute.
        /// </summary>
        private int? userKey;
        
        /// <summary>
        /// An abstract base mapped to INPOCKET. Pocket uses ParentTable mapping, so its Company
        /// column is also in INPOCKET.
        /// </summary>
        public _Pocket(Session session) : base(session) { }

        /// <summary>
        /// Kassennummer from user
        /// </summary>
        [PersistentAttribute("UserKey")]
        public int? UserKey 
        {
            // NewPocketAssistant.Execute compares this key with its pocket numbers when deciding
            // whether a pocket already exists.
            get { return userKey; }
            set { SetPropertyValue<int?>("UserKey", ref userKey, value); }
        }
    }

    /// <summary>
    /// basic ERP entity preferences
    /// </summary>
    [PersistentAttribute("INPREF")]
    [DBObjectType(ClassID = "63")]
    public abstract class _Preferences : AM._Preferences
	{
        /// <summary>
        /// Backing field for Company. Terms and every layout inherit it.
        /// </summary>
        private Company company;

		/// <summary>
		/// An abstract base mapped to INPREF, which holds both Terms and all layout rows.
		/// </summary>
		public _Preferences(Session session) : base(session){}

        /// <summary>
        /// InvoiceLayout.IsLayoutOfAbrechnungsdienst reads this inherited Company and treats null
        /// as "not a match".
        /// </summary>
        [Association]
		public Company Company 
		{
			get 	
			{ 
				return company; 
			}
			set 
			{ 
				SetPropertyValue<Company>("Company", ref company, value); 
			}
		}
	}
}
