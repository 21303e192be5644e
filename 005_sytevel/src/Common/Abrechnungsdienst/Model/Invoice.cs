/*
 * Persists an invoice row through XPO: amounts, recipient and delivery addresses, processing
 * status, reminder data and error details. Each setter writes its backing field through
 * SetPropertyValue, so the session tracks the change. An invoice belongs to one Company and holds
 * InvoiceCase and Korrekturbeleg objects through associations. GetFaelligkeitsdatum yields a due
 * date, either from a booking of type Rechnung or computed from CreationDate, the company's
 * PaymentTerm and a holiday calendar. GetNaechstesAuszahlungsdatum uses that date to search
 * Transaktion rows for the next weekday value date.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Abrechnungsdienst.Attributes;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Feiertage;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Extensions;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    /// <summary>
    /// Stored in table Invoice. Only the class, InvoiceNo and PaymasterInstitutionNo carry
    /// FibuExport labels.
    /// </summary>
    [FibuExport("Rechnung")]
    [Persistent("Invoice")]
    public class Invoice : DBEntity
    {
        /// <summary>
        /// XPO creates and loads invoices through this constructor, and the same session is the one
        /// both query methods run their XPQuery against.
        /// </summary>
        public Invoice(Session session)
            : base(session)
        {
        }

        private AccountType accountType;

        private string invoiceNo;

        private decimal total;

        private decimal overdueCharges; //Säumniszuschlag

        private decimal expenses; //Kosten

        /// <summary>
        /// Backs OffenerBetrag, which maps to the column Balance rather than to a column of its own
        /// name.
        /// </summary>
        private decimal offenerBetrag;

        private string paymasterInstitutionNo;

        private string caption;

        private string zip;

        private string city;

        private string phone;

        /// <summary>
        /// Backs the stored DueDate; GetFaelligkeitsdatum neither reads nor writes this field, so
        /// the stored value and the computed due date are independent.
        /// </summary>
        private DateTime dueDate;

        private int reminderLevel;

        private string errorCode;

        private string errorMessage;

        private ProcessStatus status;

        private string reminderNote;

        private DateTime? followupDate;

        private string street;

        private DateTime creationDate;

        private decimal coPayment;

        private decimal deduction;

        private int userkey;

        private string deliveryInstitutionNo;

        private string deliveryCaption;

        private string deliveryStreet;

        private string deliveryZip;

        private string deliveryCity;

        private string deliveryName2;

        private string exportFileName;

        private decimal finanzierungsbetrag;

        /// <summary>
        /// The enum goes through EnumStringValueConverter into a one-character column, so the
        /// converted text of every AccountType value has to fit in one character.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<AccountType>))]
        [Persistent("AccountType"), Size(1)]
        public AccountType AccountType
        {
            get
            {
                return this.accountType;
            }

            set
            {
                // SetPropertyValue stores the value and raises XPO's change notification so the
                // session sees the object as modified; every other setter in these classes follows
                // the same pattern.
                SetPropertyValue<AccountType>(nameof(this.AccountType), ref this.accountType, value);
            }
        }

        /// <summary>
        /// Limited to 21 characters, the same size as InvoiceCase.InvoiceNo.
        /// </summary>
        [FibuExport("Rechnungsnummer")]
        [Persistent("InvoiceNo"), Size(21)]
        public string InvoiceNo
        {
            get
            {
                return this.invoiceNo;
            }

            set
            {
                SetPropertyValue(nameof(this.InvoiceNo), ref this.invoiceNo, value);
            }
        }

        [Persistent("Total")]
        public decimal Total
        {
            get
            {
                return this.total;
            }

            set
            {
                SetPropertyValue(nameof(this.Total), ref this.total, value);
            }
        }

        [Persistent("OverdueCharges")]
        public decimal OverdueCharges
        {
            get
            {
                return this.overdueCharges;
            }

            set
            {
                SetPropertyValue(nameof(this.OverdueCharges), ref this.overdueCharges, value);
            }
        }

        [Persistent("Expenses")]
        public decimal Expenses
        {
            get
            {
                return this.expenses;
            }

            set
            {
                SetPropertyValue(nameof(this.Expenses), ref this.expenses, value);
            }
        }


        /// <summary>
        /// Ist der offene Betrag den Leasingempfänger betreffend
        /// </summary>
        [Persistent("Balance")]
        public decimal OffenerBetrag
        {
            get
            {
                return this.offenerBetrag;
            }

            set
            {
                SetPropertyValue(nameof(this.OffenerBetrag), ref this.offenerBetrag, value);
            }
        }

        /// <summary>
        /// Das ist das IK des Leasingempfängers <see cref="Company.InstitutionNo"/>
        /// </summary>
        [FibuExport("RechnungsempfaengerIK")]
        [Persistent("PaymasterInstitutionNo"), Size(9)]
        public string PaymasterInstitutionNo
        {
            get
            {
                return this.paymasterInstitutionNo;
            }

            set
            {
                SetPropertyValue(nameof(this.PaymasterInstitutionNo), ref this.paymasterInstitutionNo, value);
            }
        }

        [Persistent("Caption"), Size(50)]
        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                SetPropertyValue(nameof(this.Caption), ref this.caption, value);
            }
        }

        [Persistent("ZIP"), Size(10)]
        public string Zip
        {
            get
            {
                return this.zip;
            }

            set
            {
                SetPropertyValue(nameof(this.Zip), ref this.zip, value);
            }
        }

        [Persistent("City"), Size(50)]
        public string City
        {
            get
            {
                return this.city;
            }

            set
            {
                SetPropertyValue(nameof(this.City), ref this.city, value);
            }
        }

        [Persistent("Phone"), Size(50)]
        public string Phone
        {
            get
            {
                return this.phone;
            }

            set
            {
                SetPropertyValue(nameof(this.Phone), ref this.phone, value);
            }
        }

        /// <summary>
        /// <see cref="GetFaelligkeitsdatum"/>
        /// </summary>
        [DbType("date"), Persistent("DueDate")]
        public DateTime DueDate
        {
            get
            {
                return this.dueDate;
            }

            set
            {
                SetPropertyValue(nameof(this.DueDate), ref this.dueDate, value);
            }
        }

        [Persistent("ReminderLevel")]
        public int ReminderLevel
        {
            get
            {
                return this.reminderLevel;
            }

            set
            {
                SetPropertyValue(nameof(this.ReminderLevel), ref this.reminderLevel, value);
            }
        }

        [Persistent("ErrorCode"), Size(10)]
        public string ErrorCode
        {
            get
            {
                return this.errorCode;
            }

            set
            {
                SetPropertyValue(nameof(this.ErrorCode), ref this.errorCode, value);
            }
        }

        [Persistent("ErrorMessage"), Size(255)]
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                SetPropertyValue(nameof(this.ErrorMessage), ref this.errorMessage, value);
            }
        }

        [Persistent("Status")]
        public ProcessStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                SetPropertyValue(nameof(this.Status), ref this.status, value);
            }
        }

        [Persistent("ReminderNote"), Size(50)]
        public string ReminderNote
        {
            get
            {
                return this.reminderNote;
            }

            set
            {
                SetPropertyValue(nameof(this.ReminderNote), ref this.reminderNote, value);
            }
        }

        /// <summary>
        /// A date column keeps no time of day; null means no follow-up date has been set.
        /// </summary>
        [DbType("date"), Persistent("FollowupDate")]
        public DateTime? FollowupDate
        {
            get
            {
                return this.followupDate;
            }

            set
            {
                SetPropertyValue(nameof(this.FollowupDate), ref this.followupDate, value);
            }
        }

        [Persistent("Street"), Size(50)]
        public string Street
        {
            get
            {
                return this.street;
            }

            set
            {
                SetPropertyValue(nameof(this.Street), ref this.street, value);
            }
        }

        /// <summary>
        /// Date-only column; GetFaelligkeitsdatum uses its weekday to choose the base for the
        /// computed due date when no booking supplies one.
        /// </summary>
        [DbType("date"), Persistent("CreationDate")]
        public DateTime CreationDate
        {
            get
            {
                return this.creationDate;
            }

            set
            {
                SetPropertyValue(nameof(this.CreationDate), ref this.creationDate, value);
            }
        }

        [Persistent("CoPayment")]
        public decimal CoPayment
        {
            get
            {
                return this.coPayment;
            }

            set
            {
                SetPropertyValue(nameof(this.CoPayment), ref this.coPayment, value);
            }
        }

        [Persistent("Deduction")]
        public decimal Deduction
        {
            get
            {
                return this.deduction;
            }

            set
            {
                SetPropertyValue(nameof(this.Deduction), ref this.deduction, value);
            }
        }

        [Persistent("Userkey")]
        public int Userkey
        {
            get
            {
                return this.userkey;
            }

            set
            {
                SetPropertyValue(nameof(this.Userkey), ref this.userkey, value);
            }
        }

        /// <summary>
        /// Ist eine abweichende IK für die Rechnung an den Leasinggeber
        /// </summary>
        [Persistent("DeliveryInstitutionNo"), Size(9)]
        public string DeliveryInstitutionNo
        {
            get
            {
                return this.deliveryInstitutionNo;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryInstitutionNo), ref this.deliveryInstitutionNo, value);
            }
        }

        /// <summary>
        /// DeliveryCaption through DeliveryName2 form a second address block next to Caption,
        /// Street, Zip and City, with the same 50 and 10 character limits.
        /// </summary>
        [Persistent("DeliveryCaption"), Size(50)]
        public string DeliveryCaption
        {
            get
            {
                return this.deliveryCaption;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryCaption), ref this.deliveryCaption, value);
            }
        }

        [Persistent("DeliveryStreet"), Size(50)]
        public string DeliveryStreet
        {
            get
            {
                return this.deliveryStreet;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryStreet), ref this.deliveryStreet, value);
            }
        }

        [Persistent("DeliveryZip"), Size(10)]
        public string DeliveryZip
        {
            get
            {
                return this.deliveryZip;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryZip), ref this.deliveryZip, value);
            }
        }

        [Persistent("DeliveryCity"), Size(50)]
        public string DeliveryCity
        {
            get
            {
                return this.deliveryCity;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryCity), ref this.deliveryCity, value);
            }
        }

        [Persistent("DeliveryName2"), Size(50)]
        public string DeliveryName2
        {
            get
            {
                return this.deliveryName2;
            }

            set
            {
                SetPropertyValue(nameof(this.DeliveryName2), ref this.deliveryName2, value);
            }
        }

        [Persistent("ExportFileName"), Size(50)]
        public string ExportFileName
        {
            get
            {
                return this.exportFileName;
            }

            set
            {
                SetPropertyValue(nameof(this.ExportFileName), ref this.exportFileName, value);
            }
        }

        [Persistent("Finanzierungsbetrag")]
        public decimal Finanzierungsbetrag
        {
            get
            {
                return this.finanzierungsbetrag;
            }

            set
            {
                SetPropertyValue(nameof(this.Finanzierungsbetrag), ref this.finanzierungsbetrag, value);
            }
        }

        /// <summary>
        /// Both query methods read this reference: GetFaelligkeitsdatum uses Company.PaymentTerm
        /// and GetNaechstesAuszahlungsdatum compares Company.DebitAccount. An invoice without a
        /// company therefore fails with a null reference in GetFaelligkeitsdatum whenever no
        /// booking date is found.
        /// </summary>
        [Association]
        public Company Company { get => this.company; set => SetPropertyValue(nameof(Company), ref this.company, value); }
        private Company company;

        /// <summary>
        /// Counterpart of InvoiceCase.Invoice: holds the cases whose Invoice reference points to
        /// this object.
        /// </summary>
        [Association]
        public XPCollection<InvoiceCase> InvoiceCases => GetCollection<InvoiceCase>(nameof(InvoiceCases));

        /// <summary>
        /// Korrekturbeleg objects linked to this invoice; Stapel has an association collection of
        /// the same name.
        /// </summary>
        [Association]
        public XPCollection<Korrekturbeleg> Korrekturbelege => GetCollection<Korrekturbeleg>(nameof(Korrekturbelege));

        /// <summary>
        /// Adds no defaults of its own, so the fields start at their type defaults (0, null,
        /// DateTime.MinValue) unless base.Default sets something.
        /// </summary>
        protected override void Default()
        {
            base.Default();
        }

        /// <summary>
        /// Looks for the earliest booking value date on a weekday (Monday to Friday) after this
        /// invoice's due date, among all bookings of companies that share this company's debit
        /// account. Returns null when there is no due
        /// date or no matching booking. The query goes to the database through the session's
        /// XPQuery.
        /// </summary>
        public DateTime? GetNaechstesAuszahlungsdatum()
        {
            // Stays null unless the query below runs and finds a matching booking.
            var auszahlungsdatum = default(DateTime?);
            // Building the query runs nothing yet; it executes only at FirstOrDefault inside the
            // if, as LINQ execution is deferred.
            var query = new XPQuery<Transaktion>(this.Session);
            var faelligkeitsdatum = this.GetFaelligkeitsdatum();
            if (faelligkeitsdatum.HasValue)
            {
                // DayOfWeek numbers Sunday as 0 through Saturday as 6, so the range Monday (1) to
                // Friday (5) drops weekend dates. The comparison with the due date is strict.
                // Example: with a due date on a Wednesday and value dates on that Wednesday, the
                // next Saturday and the next Monday, only the Monday passes, and OrderBy makes
                // FirstOrDefault return the earliest date that passes.
                auszahlungsdatum = query.Where(t => t.Abrechnungsbeleg.Company.DebitAccount == this.Company.DebitAccount &&
                                                    t.Valutadatum > faelligkeitsdatum &&
                                                    t.Valutadatum != null &&
                                                    t.Valutadatum.Value.DayOfWeek >= DayOfWeek.Monday &&
                                                    t.Valutadatum.Value.DayOfWeek <= DayOfWeek.Friday).OrderBy(t => t.Valutadatum).Select(t => t.Valutadatum).FirstOrDefault();
            }
            return auszahlungsdatum;
        }

        public DateTime? GetFaelligkeitsdatum()
        {
            DateTime? maxDueDate = null;
            // Takes a booking of type Rechnung whose Abrechnungsbeleg belongs to this invoice. The
            // query has no ordering, so with several such bookings the database decides which one
            // comes first.
            var buchung = new XPQuery<Transaktion>(this.Session).FirstOrDefault(t => t.Abrechnungsbeleg.Invoice == this && t.Transaktionstyp == Transaktionstyp.Rechnung);
            // A booking with a value date wins outright: that date is returned as is, without
            // adding PaymentTerm or consulting the holiday calendar.
            if (buchung is not null && buchung.Valutadatum is not null)
            {
                maxDueDate = buchung.Valutadatum;
                return maxDueDate;
            }

            // Creation on Friday, Saturday or Sunday puts the base seven days after the start of
            // the week returned by BeginOfWeek; Monday to Thursday put it two days after that
            // start.
            if (this.CreationDate.DayOfWeek == DayOfWeek.Friday || this.CreationDate.DayOfWeek == DayOfWeek.Saturday || this.CreationDate.DayOfWeek == DayOfWeek.Sunday)
            {
                maxDueDate = this.CreationDate.BeginOfWeek().AddDays(7); //nächste Woche Montag
            }
            else
            {
                maxDueDate = this.CreationDate.BeginOfWeek().AddDays(2); //this week Wednesday
            }

            // On failure TryParse sets paymentTerm to 0, and a null PaymentTerm also fails the
            // parse. ThrowIf is then called with true and the unparsable text as its message
            // argument.
            if (!int.TryParse(this.Company.PaymentTerm, out var paymentTerm))
            {
                ExceptionFactory.ThrowIf(true, "Der Wert '{0}' für PaymentTerm kann nicht in einen Integerwert umgewandelt werden.", this.Company.PaymentTerm);
            }

            // Example: an invoice created on a Saturday with PaymentTerm "14" gives start of week
            // + 7 + 14, that is start of week + 21 days.
            maxDueDate =  maxDueDate?.AddDays(paymentTerm);
            // A new calendar is built on every call, always for Nordrhein_Westfalen, whatever the
            // company.
            var kalender = new Feiertagskalender(Bundesland.Nordrhein_Westfalen);
            // Both branches above assign maxDueDate, so Value cannot throw here. The method
            // returns whatever GetNaechsterArbeitstag gives for that date.
            maxDueDate = kalender.GetNaechsterArbeitstag(maxDueDate.Value);
            return maxDueDate;
        }
    }
}
