/*
 * Persists one case row with its amounts, scan and image data, document position, status flags and
 * error details. Every setter goes through SetPropertyValue so XPO tracks changes. Each case links
 * to a Company and to an Invoice; the Invoice link is the other end of Invoice.InvoiceCases. A
 * case also holds a collection of Transaktion objects. GetCaption builds a readable label from the
 * creation date, the patient caption and the linked invoice's caption.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Common.Abrechnungsdienst.Attributes;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Common.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using System;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    /// <summary>
    /// Stored in table InvoiceCase. Only the class, Company and Invoice carry FibuExport labels.
    /// </summary>
    [FibuExport("Abrechnungsbeleg")]
    [Persistent("InvoiceCase")]
    public class InvoiceCase : DBEntity
    {
        public InvoiceCase(Session session)
            : base(session)
        {
        }

        private string errorCode;

        private string errorMessage;

        private string prescriptionForm;

        private decimal total;

        private decimal coPayment;

        private string recordNo;

        private decimal auslagen;

        private string imageFile;

        private DateTime? fiscalPeriod;

        private DateTime? dateScanned;

        private string register;

        private string invoiceNo;

        /// <summary>
        /// isValidated through isImageImported are stored as int columns rather than bool, and
        /// nothing here limits them to 0 and 1. isTransactionCreated is a real bool.
        /// </summary>
        private int isValidated;

        private int isReturned;

        private int isInvoicePrinted;

        private int isFactored;

        private int isBilled;
        private int isImageImported;
        private DateTime creationDate;

        private string patientCaption;

        private string scanCode;

        private int invoiceUserKey;

        private string documentNo;

        private int? documentPosition;

        private int? pocketNo;
        private int? imageCounter;

        private bool isTransactionCreated;

        private string ursprungsFallnummer;

        private Verarbeitungskennzeichen verarbeitungskennzeichen;

        /// <summary>
        /// Exported under the label Debitor. It is set independently of Invoice.Company, and
        /// nothing here keeps the two equal.
        /// </summary>
        [FibuExport("Debitor")]
        [Association]
        public Company Company
        {
            get => this.company;
            set => SetPropertyValue(nameof(Company), ref this.company, value);
        }

        private Company company;

        [Persistent("ErrorCode"), Size(10)]
        public string ErrorCode
        {
            get => this.errorCode;
            set => SetPropertyValue(nameof(ErrorCode), ref this.errorCode, value);
        }

        [Persistent("ErrorMessage"), Size(255)]
        public string ErrorMessage
        {
            get => this.errorMessage;
            set => SetPropertyValue(nameof(ErrorMessage), ref this.errorMessage, value);
        }

        /// <summary>
        /// Limited to four characters; longer text does not fit the column.
        /// </summary>
        [Persistent("PrescriptionForm"), Size(4)]
        public string PrescriptionForm
        {
            get => this.prescriptionForm;
            set => SetPropertyValue(nameof(PrescriptionForm), ref this.prescriptionForm, value);
        }

        [Persistent("Total")]
        public decimal Total
        {
            get => this.total;
            set => SetPropertyValue(nameof(Total), ref this.total, value);
        }

        [Persistent("CoPayment")]
        public decimal CoPayment
        {
            get => this.coPayment;
            set => SetPropertyValue(nameof(CoPayment), ref this.coPayment, value);
        }

        [Persistent("Auslagen")]
        public decimal Auslagen
        {
            get => this.auslagen;
            set => SetPropertyValue(nameof(Auslagen), ref this.auslagen, value);
        }

        /// <summary>
        /// RecordNo and DocumentNo are both limited to six characters.
        /// </summary>
        [Persistent("RecordNo"), Size(6)]
        public string RecordNo
        {
            get => this.recordNo;
            set => SetPropertyValue(nameof(RecordNo), ref this.recordNo, value);
        }

        [Persistent("ImageFile"), Size(255)]
        public string ImageFile
        {
            get => this.imageFile;
            set => SetPropertyValue(nameof(ImageFile), ref this.imageFile, value);
        }

        /// <summary>
        /// A date column, so any time of day is dropped; null means no fiscal period is set.
        /// </summary>
        [Persistent("FiscalPeriod"), DbType("date")]
        public DateTime? FiscalPeriod
        {
            get => this.fiscalPeriod;
            set => SetPropertyValue(nameof(FiscalPeriod), ref this.fiscalPeriod, value);
        }

        [Persistent("DateScanned"), DbType("date")]
        public DateTime? DateScanned
        {
            get => this.dateScanned;
            set => SetPropertyValue(nameof(DateScanned), ref this.dateScanned, value);
        }

        [Persistent("Register"), Size(5)]
        public string Register
        {
            get => this.register;
            set => SetPropertyValue(nameof(Register), ref this.register, value);
        }

        /// <summary>
        /// Stored on the case as its own 21-character text, next to the Invoice reference. Nothing
        /// here keeps it equal to Invoice.InvoiceNo.
        /// </summary>
        [Persistent("InvoiceNo"), Size(21)]
        public string InvoiceNo
        {
            get => this.invoiceNo;
            set => SetPropertyValue(nameof(InvoiceNo), ref this.invoiceNo, value);
        }

        [Persistent("IsValidated")]
        public int IsValidated
        {
            get => this.isValidated;
            set => SetPropertyValue(nameof(IsValidated), ref this.isValidated, value);
        }

        [Persistent("IsReturned")]
        public int IsReturned
        {
            get => this.isReturned;
            set => SetPropertyValue(nameof(IsReturned), ref this.isReturned, value);
        }

        [Persistent("IsInvoicePrinted")]
        public int IsInvoicePrinted
        {
            get => this.isInvoicePrinted;
            set => SetPropertyValue(nameof(IsInvoicePrinted), ref this.isInvoicePrinted, value);
        }

        [Persistent("IsFactored")]
        public int IsFactored
        {
            get => this.isFactored;
            set => SetPropertyValue(nameof(IsFactored), ref this.isFactored, value);
        }

        [Persistent("IsBilled")]
        public int IsBilled
        {
            get => this.isBilled;
            set => SetPropertyValue(nameof(IsBilled), ref this.isBilled, value);
        }

        [Persistent("IsImageImported")]
        public int IsImageImported
        {
            get => this.isImageImported;
            set => SetPropertyValue(nameof(IsImageImported), ref this.isImageImported, value);
        }

        [DbType("date"), Persistent("CreationDate")]
        public DateTime CreationDate
        {
            get => this.creationDate;
            set => SetPropertyValue(nameof(CreationDate), ref this.creationDate, value);
        }

        [Persistent("PatientCaption"), Size(80)]
        public string PatientCaption
        {
            get => this.patientCaption;
            set => SetPropertyValue(nameof(PatientCaption), ref this.patientCaption, value);
        }

        /// <summary>
        /// Limited to 12 characters.
        /// </summary>
        [Persistent("ScanCode"), Size(12)]
        public string ScanCode
        {
            get => this.scanCode;
            set => SetPropertyValue(nameof(ScanCode), ref this.scanCode, value);
        }

        [Persistent("InvoiceUserKey")]
        public int InvoiceUserKey
        {
            get => this.invoiceUserKey;
            set => SetPropertyValue(nameof(InvoiceUserKey), ref this.invoiceUserKey, value);
        }

        [Persistent("DocumentNo"), Size(6)]
        public string DocumentNo
        {
            get => this.documentNo;
            set => SetPropertyValue(nameof(DocumentNo), ref this.documentNo, value);
        }

        /// <summary>
        /// DocumentPosition, PocketNo and ImageCounter are nullable, so null means no value has
        /// been recorded, which is distinct from 0.
        /// </summary>
        [Persistent("DocumentPosition")]
        public int? DocumentPosition
        {
            get => this.documentPosition;
            set => SetPropertyValue(nameof(DocumentPosition), ref this.documentPosition, value);
        }

        [Persistent("PocketNo")]
        public int? PocketNo
        {
            get => this.pocketNo;
            set => SetPropertyValue(nameof(PocketNo), ref this.pocketNo, value);
        }

        [Persistent("ImageCounter")]
        public int? ImageCounter
        {
            get => this.imageCounter;
            set => SetPropertyValue(nameof(ImageCounter), ref this.imageCounter, value);
        }

        /// <summary>
        /// Unlike the int status flags above, this one is a bool column.
        /// </summary>
        [Persistent("IsTransactionCreated")]
        public bool IsTransactionCreated
        {
            get => this.isTransactionCreated;
            set => SetPropertyValue(nameof(IsTransactionCreated), ref this.isTransactionCreated, value);
        }

        /// <summary>
        /// Exported under the label Rechnung. XPO keeps Invoice.InvoiceCases in step when this
        /// reference changes.
        /// </summary>
        [FibuExport("Rechnung")]
        [Association]
        public Invoice Invoice
        {
            get => this.invoice;
            set => SetPropertyValue(nameof(Invoice), ref this.invoice, value);
        }

        private Invoice invoice;

        /// <summary>
        /// Declares no Size, unlike the other text properties of this class.
        /// </summary>
        [Persistent("UrsprungsFallnummer")]
        public string UrsprungsFallnummer
        {
            get => this.ursprungsFallnummer;
            set => SetPropertyValue(nameof(UrsprungsFallnummer), ref this.ursprungsFallnummer, value);
        }

        /// <summary>
        /// Stored as text through EnumStringValueConverter in a two-character column, so every
        /// converted value has to fit in two characters.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<Verarbeitungskennzeichen>))]
        [Persistent("Verarbeitungskennzeichen"), Size(2)]
        public Verarbeitungskennzeichen Verarbeitungskennzeichen
        {
            get => this.verarbeitungskennzeichen;
            set => SetPropertyValue(nameof(Verarbeitungskennzeichen), ref this.verarbeitungskennzeichen, value);
        }

        /// <summary>
        /// Transaktion objects associated with this case, loaded through GetCollection.
        /// </summary>
        [Association]
        public XPCollection<Transaktion> Transaktionen => GetCollection<Transaktion>(nameof(Transaktionen));

        protected override string GetCaption()
        {
            // The custom format's dots are literal, giving day.month.four-digit year. A case
            // without an invoice shows empty quotes in place of the invoice caption.
            return $"Vo. vom '{CreationDate.ToString("dd.MM.yyyy")}' für '{PatientCaption}' an '{this.Invoice?.Caption}'.";
        }
    }
}
