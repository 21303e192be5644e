/*
 * Stores one billing customer record with DevExpress XPO. Every property writes through
 * SetPropertyValue, so the owning Session tracks each change and writes it on commit to the column
 * named in Persistent, using the length given by Size. Many properties also carry a FibuExport
 * attribute with a German label, and the class itself carries the label Debitor. Associations tie
 * the company to one CalendarType and to the InvoiceCase, Invoice and Auszahlungsbeleg objects
 * that refer back to it. GetCalendar uses the CalendarType link to fetch the matching Calendar
 * entries.
 */
using DevExpress.Xpo;
using sytevel.Common.Abrechnungsdienst.Attributes;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Xpo.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    /// <summary>
    /// Only some columns carry a FibuExport label. Bank codes, account numbers, Username, Password,
    /// IsDisabled, PrintControl, the pocket settings, the two factoring switches, ExcludedCaseTypes
    /// and CalendarType have none.
    /// </summary>
    [FibuExport("Debitor")]
    [Persistent("Company")]
    public class Company : Core.Xpo.DBEntity
    {
        /// <summary>
        /// Each backing field holds exactly one property value. Set them only through their
        /// property, because a direct field write skips XPO change tracking and is not saved on
        /// commit.
        /// </summary>
        private string register;
        private string caption;
        private string names;
        private string zip;
        private string city;
        private string institutionNo;
        private string debitAccount;
        private string factoringBankCode;
        private string factoringAccount;
        private string factoringPartner;
        private string username;
        private string password;
        /// <summary>
        /// This is nullable, so the column can hold null as well as true or false. Readers must
        /// decide how to treat null, because it is not the same value as false.
        /// </summary>
        private bool? isDisabled;
        private string street;
        /// <summary>
        /// Unlike pricePerItem and pickupCharge this is not nullable, so a charge that was never
        /// set reads as 0 rather than null.
        /// </summary>
        private decimal basicCharge;
        private decimal? pricePerItem;
        private int? interval;
        private bool? useExpressPickup;
        private string paymentTerm;
        /// <summary>
        /// An enum value rather than a string. Its stored form comes from the converter declared on
        /// the property.
        /// </summary>
        private AccountType accountType;
        private string email;
        private DateTime? firstAccount;
        private DateTime? lastAccount;
        private string printControl;
        private string customerAccount;
        private string customerBankCode;
        private string dpscInstitutionNo;
        private DateTime? predecessorExpiration;
        private bool? usePocketMode;
        private int? numberOfPockets;
        private decimal? pickupCharge;
        private decimal extraCharge;
        private string factoringBIC;
        private string factoringIBAN;
        private string customerBIC;
        private string customerIBAN;
        private bool? useOnlineFactoring;
        private bool? isFactoringPrevented;
        private string rate;
        private int? itemsFree;
        private string excludedCaseTypes;
        /// <summary>
        /// A reference to another persistent object, not a foreign key value. XPO loads and saves
        /// the link through the CalendarType association.
        /// </summary>
        private CalendarType calendarType;

        /// <summary>
        /// XPO creates and loads the entity through this constructor. The object belongs to the
        /// given Session and is saved when that session commits.
        /// </summary>
        public Company(Session session) : base(session) { }

        [FibuExport("Registriernummer")]
        [Persistent("Register")]
        [Size(5)]
        public string Register
        {
            get { return register; }
            // SetPropertyValue compares the new value with the field, assigns it and raises the
            // change notification. The object is then marked modified and the value is written on
            // commit.
            set { SetPropertyValue(nameof(Register), ref register, value); }
        }

        [FibuExport("Bezeichnung")]
        [Persistent("Caption")]
        [Size(50)]
        public string Caption
        {
            get { return caption; }
            set { SetPropertyValue(nameof(Caption), ref caption, value); }
        }

        [FibuExport("Namen")]
        [Persistent("Names")]
        [Size(70)]
        public string Names
        {
            get { return names; }
            set { SetPropertyValue(nameof(Names), ref names, value); }
        }

        [FibuExport("PLZ")]
        [Persistent("ZIP")]
        [Size(8)]
        public string Zip
        {
            get { return zip; }
            set { SetPropertyValue(nameof(Zip), ref zip, value); }
        }

        [FibuExport("Ort")]
        [Persistent("City")]
        [Size(50)]
        public string City
        {
            get { return city; }
            set { SetPropertyValue(nameof(City), ref city, value); }
        }

        [FibuExport("IK")]
        [Persistent("InstitutionNo")]
        [Size(9)]
        public string InstitutionNo
        {
            get { return institutionNo; }
            set { SetPropertyValue(nameof(InstitutionNo), ref institutionNo, value); }
        }

        /// <summary>
        /// This is the only Debitor column that holds the account number in the export. It is
        /// limited to 10 characters, the same length as FactoringAccount and CustomerAccount.
        /// </summary>
        [FibuExport("DebitorenNummer")]
        [Persistent("DebitAccount")]
        [Size(10)]
        public string DebitAccount
        {
            get { return debitAccount; }
            set { SetPropertyValue(nameof(DebitAccount), ref debitAccount, value); }
        }

        [Persistent("FactoringBankCode")]
        [Size(8)]
        public string FactoringBankCode
        {
            get { return factoringBankCode; }
            set { SetPropertyValue(nameof(FactoringBankCode), ref factoringBankCode, value); }
        }

        [Persistent("FactoringAccount")]
        [Size(10)]
        public string FactoringAccount
        {
            get { return factoringAccount; }
            set { SetPropertyValue(nameof(FactoringAccount), ref factoringAccount, value); }
        }

        [FibuExport("CodeFactoringPartner")]
        [Persistent("FactoringPartner")]
        [Size(50)]
        public string FactoringPartner
        {
            get { return factoringPartner; }
            set { SetPropertyValue(nameof(FactoringPartner), ref factoringPartner, value); }
        }

        /// <summary>
        /// Username and Password are plain string columns of up to 50 characters. No FibuExport
        /// label is on either one.
        /// </summary>
        [Persistent("Username")]
        [Size(50)]
        public string Username
        {
            get { return username; }
            set { SetPropertyValue(nameof(Username), ref username, value); }
        }

        [Persistent("Password")]
        [Size(50)]
        public string Password
        {
            get { return password; }
            set { SetPropertyValue(nameof(Password), ref password, value); }
        }

        [Persistent("Disabled")]
        public bool? IsDisabled
        {
            get { return isDisabled; }
            set { SetPropertyValue(nameof(IsDisabled), ref isDisabled, value); }
        }

        [FibuExport("Strasse")]
        [Persistent("Street")]
        [Size(50)]
        public string Street
        {
            get { return street; }
            set { SetPropertyValue(nameof(Street), ref street, value); }
        }

        [FibuExport("Basispreis")]
        [Persistent("BasicCharge")]
        public decimal BasicCharge
        {
            get { return basicCharge; }
            set { SetPropertyValue(nameof(BasicCharge), ref basicCharge, value); }
        }

        /// <summary>
        /// Nullable, unlike BasicCharge. A company with no per-item price stores null, which is
        /// distinct from a price of 0.
        /// </summary>
        [FibuExport("PreisProVerordnung")]
        [Persistent("PricePerItem")]
        public decimal? PricePerItem
        {
            get { return pricePerItem; }
            set { SetPropertyValue(nameof(PricePerItem), ref pricePerItem, value); }
        }

        [FibuExport("Intervall")]
        [Persistent("Interval")]
        public int? Interval
        {
            get { return interval; }
            set { SetPropertyValue(nameof(Interval), ref interval, value); }
        }

        [FibuExport("Abholung")]
        [Persistent("ExpressPickup")]
        public bool? UseExpressPickup
        {
            get { return useExpressPickup; }
            set { SetPropertyValue(nameof(UseExpressPickup), ref useExpressPickup, value); }
        }

        [FibuExport("Zahlungsbedingungen")]
        [Persistent("PaymentTerm")]
        [Size(2)]
        public string PaymentTerm
        {
            get { return paymentTerm; }
            set { SetPropertyValue(nameof(PaymentTerm), ref paymentTerm, value); }
        }

        /// <summary>
        /// EnumStringValueConverter turns the enum into a string. That string must fit the
        /// one-character column set by Size(1), so the stored form of every AccountType member has
        /// to stay within one character.
        /// </summary>
        [FibuExport("AccountTyp")]
        [Persistent("AccountType")]
        [Size(1)]
        [ValueConverter(typeof(EnumStringValueConverter<AccountType>))]
        public AccountType AccountType
        {
            get { return accountType; }
            set { SetPropertyValue(nameof(AccountType), ref accountType, value); }
        }

        [FibuExport("EMail")]
        [Persistent("Email")]
        [Size(50)]
        public string Email
        {
            get { return email; }
            set { SetPropertyValue(nameof(Email), ref email, value); }
        }

        /// <summary>
        /// The column is declared as SQL date, which keeps no time of day. LastAccount and
        /// PredecessorExpiration use the same mapping.
        /// </summary>
        [FibuExport("ErsterAbrechnungstag")]
        [Persistent("FirstAccount")]
        [DbType("date")]
        public DateTime? FirstAccount
        {
            get { return firstAccount; }
            set { SetPropertyValue(nameof(FirstAccount), ref firstAccount, value); }
        }

        [FibuExport("LetzterAbrechnungstag")]
        [Persistent("LastAccount")]
        [DbType("date")]
        public DateTime? LastAccount
        {
            get { return lastAccount; }
            set { SetPropertyValue(nameof(LastAccount), ref lastAccount, value); }
        }

        /// <summary>
        /// There is no Size attribute here, so the column takes XPO's default string length rather
        /// than a length chosen for this field.
        /// </summary>
        [Persistent("PrintControl")]
        public string PrintControl
        {
            get { return printControl; }
            set { SetPropertyValue(nameof(PrintControl), ref printControl, value); }
        }

        [Persistent("CustomerAccount")]
        [Size(10)]
        public string CustomerAccount
        {
            get { return customerAccount; }
            set { SetPropertyValue(nameof(CustomerAccount), ref customerAccount, value); }
        }

        [Persistent("CustomerBankCode")]
        [Size(8)]
        public string CustomerBankCode
        {
            get { return customerBankCode; }
            set { SetPropertyValue(nameof(CustomerBankCode), ref customerBankCode, value); }
        }

        /// <summary>
        /// The value comes from a different source than InstitutionNo but has the same
        /// nine-character limit.
        /// </summary>
        [FibuExport("AbrechungsdienstIK")]
        [Persistent("DpscInstitutionNo")]
        [Size(9)]
        public string DpscInstitutionNo
        {
            get { return dpscInstitutionNo; }
            set { SetPropertyValue(nameof(DpscInstitutionNo), ref dpscInstitutionNo, value); }
        }

        [FibuExport("AblaufdatumVorherigerDienstleister")]
        [Persistent("PredecessorExpiration")]
        [DbType("date")]
        public DateTime? PredecessorExpiration
        {
            get { return predecessorExpiration; }
            set { SetPropertyValue(nameof(PredecessorExpiration), ref predecessorExpiration, value); }
        }

        [Persistent("PocketMode")]
        public bool? UsePocketMode
        {
            get { return usePocketMode; }
            set { SetPropertyValue(nameof(UsePocketMode), ref usePocketMode, value); }
        }

        /// <summary>
        /// Nullable and separate from UsePocketMode. No code in this class checks the two against
        /// each other.
        /// </summary>
        [Persistent("NumberOfPockets")]
        public int? NumberOfPockets
        {
            get { return numberOfPockets; }
            set { SetPropertyValue(nameof(NumberOfPockets), ref numberOfPockets, value); }
        }

        [FibuExport("AbholungsPreis")]
        [Persistent("PickupCharge")]
        public decimal? PickupCharge
        {
            get { return pickupCharge; }
            set { SetPropertyValue(nameof(PickupCharge), ref pickupCharge, value); }
        }

        /// <summary>
        /// Like BasicCharge, this is not nullable and defaults to 0.
        /// </summary>
        [FibuExport("ExtraPreis")]
        [Persistent("ExtraCharge")]
        public decimal ExtraCharge
        {
            get { return extraCharge; }
            set { SetPropertyValue(nameof(ExtraCharge), ref extraCharge, value); }
        }

        [FibuExport("AbrechnungsdienstBIC")]
        [Persistent("FactoringBIC")]
        [Size(11)]
        public string FactoringBIC
        {
            get { return factoringBIC; }
            set { SetPropertyValue(nameof(FactoringBIC), ref factoringBIC, value); }
        }

        /// <summary>
        /// The IBAN columns allow 27 characters and the BIC columns allow 11. Longer values do not
        /// fit the mapped columns.
        /// </summary>
        [FibuExport("AbrechnungsdienstIBAN")]
        [Persistent("FactoringIBAN")]
        [Size(27)]
        public string FactoringIBAN
        {
            get { return factoringIBAN; }
            set { SetPropertyValue(nameof(FactoringIBAN), ref factoringIBAN, value); }
        }

        [FibuExport("KundenBIC")]
        [Persistent("CustomerBIC")]
        [Size(11)]
        public string CustomerBIC
        {
            get { return customerBIC; }
            set { SetPropertyValue(nameof(CustomerBIC), ref customerBIC, value); }
        }

        [FibuExport("KundenIBAN")]
        [Persistent("CustomerIBAN")]
        [Size(27)]
        public string CustomerIBAN
        {
            get { return customerIBAN; }
            set { SetPropertyValue(nameof(CustomerIBAN), ref customerIBAN, value); }
        }

        [Persistent("OnlineFactoring")]
        public bool? UseOnlineFactoring
        {
            get { return useOnlineFactoring; }
            set { SetPropertyValue(nameof(UseOnlineFactoring), ref useOnlineFactoring, value); }
        }

        /// <summary>
        /// Nullable like UseOnlineFactoring, and nothing in this class forbids both flags being
        /// true at once.
        /// </summary>
        [Persistent("PreventFactoring")]
        public bool? IsFactoringPrevented
        {
            get { return isFactoringPrevented; }
            set { SetPropertyValue(nameof(IsFactoringPrevented), ref isFactoringPrevented, value); }
        }

        /// <summary>
        /// Kept as text with no Size, while the other charges are decimals. Any calculation with it
        /// needs parsing first.
        /// </summary>
        [FibuExport("Preis")]
        [Persistent("Rate")]
        public string Rate
        {
            get { return rate; }
            set { SetPropertyValue(nameof(Rate), ref rate, value); }
        }

        [FibuExport("AnzahlFreierVerordnungen")]
        [Persistent("ItemsFree")]
        public int? ItemsFree
        {
            get { return itemsFree; }
            set { SetPropertyValue(nameof(ItemsFree), ref itemsFree, value); }
        }

        /// <summary>
        /// A single text column of up to 100 characters. This class does not split or read its
        /// contents.
        /// </summary>
        [Persistent("ExcludedCaseTypes")]
        [Size(100)]
        public string ExcludedCaseTypes
        {
            get { return excludedCaseTypes; }
            set { SetPropertyValue(nameof(ExcludedCaseTypes), ref excludedCaseTypes, value); }
        }

        /// <summary>
        /// The reference side of the calendar type link. Changing it changes which entries
        /// GetCalendar returns.
        /// </summary>
        [Association]
        public CalendarType CalendarType
        {
            get { return calendarType; }
            set { SetPropertyValue(nameof(CalendarType), ref calendarType, value);}
        }

        # region Referenzen

        /// <summary>
        /// GetCollection returns the XPO collection of InvoiceCase objects whose association
        /// reference points at this company. Adding an item sets that reference. The name passed
        /// must match the property, and nameof keeps the two in step.
        /// </summary>
        [Association]
        public XPCollection<InvoiceCase> InvoiceCases
        {
            get { return GetCollection<InvoiceCase>(nameof(InvoiceCases)); }
        }

        [Association]
        public XPCollection<Invoice> Invoices
        {
            get { return GetCollection<Invoice>(nameof(Invoices)); }
        }

        [Association]
        public XPCollection<Auszahlungsbeleg> Auszahlungsbelege
        {
            get { return GetCollection<Auszahlungsbeleg>(nameof(Auszahlungsbelege)); }
        }

        #endregion

        /// <summary>
        /// Returns null, not an empty list, when no CalendarType is set, so callers must check for
        /// null. Otherwise it returns the matching entries, which may be an empty list. For
        /// example, if a company has CalendarType T and the session holds three Calendar entries,
        /// two of them with T, the result is a list of 2.
        /// </summary>
        public List<Calendar> GetCalendar()
        {
            List<Calendar> calendar = null;

            if (CalendarType != null)
            {
                // The collection is built without criteria, so it loads every Calendar in the
                // Session. Enumerable.Where then filters in memory by reference equality with
                // CalendarType. No order is set, so the list follows the order in which the
                // entries load.
                calendar = new XPCollection<Calendar>(Session).Where(c => c.CalendarType == CalendarType).ToList();
            }

            return calendar;
        }

        public void CommonMethod()
        {
        }
    }
}
