/*
 * Defines two XPO persistent classes whose columns are stored in their base class's table: an
 * accounting record and a mapping subclass that adds an external account number. Every property
 * setter goes through SetPropertyValue, so the owning Session sees each change. Default applies
 * the base defaults first and then the record's own starting values. The Source reference is saved
 * as two private columns, a class ID and an ID, that the Source property reads and writes
 * together. Direction and the four mapping links are marked non-persistent, so they live only on
 * the object in memory.
 */
using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Common.Core.Xpo.Converters;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
    /// <summary>
    /// ParentTable inheritance adds this class's columns to the base class's table instead of
    /// creating a separate table, so every column name declared below must not clash with those
    /// already in that table.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "FR1")]
    public class AccountingRecord : _AccountingRecord
    {
        #region private members
        /// <summary>
        /// Raw storage for the Source reference, kept in step by the Source property; the remaining
        /// fields are plain backing stores for the properties below.
        /// </summary>
        private string sourceClassID;
        private string sourceID;
        private DateTime? documentDate;
        private DateTime? bookingDate;
        private NumberRange documentNumberRange;
        private string documentNumber;
        private string description;
        private decimal? amount;
        private decimal? amountExclusiveTax;
        private decimal? taxAmount;
        private string debitAccount;
        private string creditAccount;
        private string debitTaxKey;
        private string creditTaxKey;
        private string costCenter;
        private string costObject;
        private Currency currency;
        private string reference;
        private DescriptionNumber descriptionNumber;
        private int? costSigningFactor;
        private bool? isRecordCanceled;
        private int? transactionNo;
        private int? duePeriod;
        private DateTime? dueDate;
        private double? taxRate;
        private Direction direction;
        private AccountingHeader accountingHeader;
        private DBEntity source;
        private Terms terms;
        private _Mapping costCenterLink;
        private _Mapping costObjectLink;
        private _Mapping debitAccountLink;
        private _Mapping creditAccountLink;
        #endregion

        #region c'tors and services
        public AccountingRecord(Session session) : base(session)
        {
        }

        /// <summary>
        /// Runs base.Default first so the values set here replace any the base sets for the same
        /// properties. A new record starts with cost signing factor 1, direction Import, due period
        /// 0 and not canceled.
        /// </summary>
        protected override void Default()
        {
            // The catch only rethrows, so any exception from base.Default or a setter reaches the
            // caller unchanged.
            try
            {
                base.Default();

                this.CostSigningFactor = 1;
                this.Direction = Direction.Import;
                this.DuePeriod = 0;
                this.IsRecordCanceled = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Private so that callers set the source only through Source, which keeps this class ID,
        /// SourceID and the cached object consistent; stored in column "_Source" with a length of
        /// 8.
        /// </summary>
        [Persistent("_Source")]
        [Size(8)]
        private string SourceClassID
        {
            get => sourceClassID;
            set => SetPropertyValue(nameof(SourceClassID), ref sourceClassID, value);
        }

        /// <summary>
        /// Second half of the stored Source reference, in column "Source" with a length of 12; it
        /// is meaningful only together with SourceClassID.
        /// </summary>
        [Persistent("Source")]
        [Size(12)]
        private string SourceID
        {
            get => sourceID;
            set => SetPropertyValue(nameof(SourceID), ref sourceID, value);
        }

        /// <summary>
        /// The date column type keeps only the calendar date, so any time of day on the value is
        /// not kept once it is written.
        /// </summary>
        [Persistent("DocumentDate"), DbType("date")]
        public DateTime? DocumentDate
        {
            get => documentDate;
            set => SetPropertyValue(nameof(DocumentDate), ref documentDate, value);
        }

        [Persistent("BookingDate"), DbType("date")]
        public DateTime? BookingDate
        {
            get => bookingDate;
            set => SetPropertyValue(nameof(BookingDate), ref bookingDate, value);
        }

        /// <summary>
        /// The converter stores the enum as its name in a string column of length 10, so every
        /// NumberRange member name has to fit that length.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<NumberRange>)), Persistent("DocumentNumberRange"), Size(10)]
        public NumberRange DocumentNumberRange
        {
            get => documentNumberRange;
            set => SetPropertyValue(nameof(DocumentNumberRange), ref documentNumberRange, value);
        }

        [Persistent("DocumentNumber"), Size(20)]
        public string DocumentNumber
        {
            get => documentNumber;
            set => SetPropertyValue(nameof(DocumentNumber), ref documentNumber, value);
        }

        [Persistent("Description"), Size(32)]
        public string Description
        {
            get => description;
            set => SetPropertyValue(nameof(Description), ref description, value);
        }

        /// <summary>
        /// Amount, AmountExclusiveTax and TaxAmount are stored independently, and nothing in this
        /// class computes one from the others or checks that they add up.
        /// </summary>
        [Persistent("Amount")]
        public decimal? Amount
        {
            get => amount;
            set => SetPropertyValue(nameof(Amount), ref amount, value);
        }

        [Persistent("AmountExclusiveTax")]
        public decimal? AmountExclusiveTax
        {
            get => amountExclusiveTax;
            set => SetPropertyValue(nameof(AmountExclusiveTax), ref amountExclusiveTax, value);
        }

        [Persistent("TaxAmount")]
        public decimal? TaxAmount
        {
            get => taxAmount;
            set => SetPropertyValue(nameof(TaxAmount), ref taxAmount, value);
        }

        /// <summary>
        /// Account, tax key and cost fields are stored as strings of length 10 each; the matching
        /// *Link properties further down are not saved alongside them.
        /// </summary>
        [Persistent("DebitAccount"), Size(10)]
        public string DebitAccount
        {
            get => debitAccount;
            set => SetPropertyValue(nameof(DebitAccount), ref debitAccount, value);
        }

        [Persistent("CreditAccount"), Size(10)]
        public string CreditAccount
        {
            get => creditAccount;
            set => SetPropertyValue(nameof(CreditAccount), ref creditAccount, value);
        }

        [Persistent("DebitTaxKey"), Size(10)]
        public string DebitTaxKey
        {
            get => debitTaxKey;
            set => SetPropertyValue(nameof(DebitTaxKey), ref debitTaxKey, value);
        }

        [Persistent("CreditTaxKey"), Size(10)]
        public string CreditTaxKey
        {
            get => creditTaxKey;
            set => SetPropertyValue(nameof(CreditTaxKey), ref creditTaxKey, value);
        }

        [Persistent("CostCenter"), Size(10)]
        public string CostCenter
        {
            get => costCenter;
            set => SetPropertyValue(nameof(CostCenter), ref costCenter, value);
        }

        [Persistent("CostObject"), Size(10)]
        public string CostObject
        {
            get => costObject;
            set => SetPropertyValue(nameof(CostObject), ref costObject, value);
        }

        /// <summary>
        /// Stored as the enum's name in a string column of length 4, so every Currency member name
        /// has to fit that length.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<Currency>)), Persistent("Currency"), Size(4)]
        public Currency Currency
        {
            get => currency;
            set => SetPropertyValue(nameof(Currency), ref currency, value);
        }

        [Persistent("Reference"), Size(64)]
        public string Reference
        {
            get => reference;
            set => SetPropertyValue(nameof(Reference), ref reference, value);
        }

        [Persistent("DescriptionNumber")]
        public DescriptionNumber DescriptionNumber
        {
            get => descriptionNumber;
            set => SetPropertyValue(nameof(DescriptionNumber), ref descriptionNumber, value);
        }

        /// <summary>
        /// Nullable, but Default sets it to 1 for new records; it is persisted in column
        /// "CostSigningFactor".
        /// </summary>
        [Persistent("CostSigningFactor")]
        public int? CostSigningFactor
        {
            get => costSigningFactor;
            set => SetPropertyValue(nameof(CostSigningFactor), ref costSigningFactor, value);
        }

        /// <summary>
        /// The property name differs from its column, which is "RecordCanceled"; Default
        /// initialises it to false.
        /// </summary>
        [Persistent("RecordCanceled")]
        public bool? IsRecordCanceled
        {
            get => isRecordCanceled;
            set => SetPropertyValue(nameof(IsRecordCanceled), ref isRecordCanceled, value);
        }

        [Persistent("TransactionNo")]
        public int? TransactionNo
        {
            get => transactionNo;
            set => SetPropertyValue(nameof(TransactionNo), ref transactionNo, value);
        }

        /// <summary>
        /// Default sets this to 0, while DueDate is an independent field that this class does not
        /// derive from DuePeriod.
        /// </summary>
        [Persistent("DuePeriod")]
        public int? DuePeriod
        {
            get => duePeriod;
            set => SetPropertyValue(nameof(DuePeriod), ref duePeriod, value);
        }

        [Persistent("DueDate"), DbType("date")]
        public DateTime? DueDate
        {
            get => dueDate;
            set => SetPropertyValue(nameof(DueDate), ref dueDate, value);
        }

        [Persistent("TaxRate")]
        public double? TaxRate
        {
            get => taxRate;
            set => SetPropertyValue(nameof(TaxRate), ref taxRate, value);
        }

        /// <summary>
        /// Not saved, so its value exists only on the object in memory, and Default sets it to
        /// Import.
        /// </summary>
        [NonPersistent]
        public Direction Direction
        {
            get => direction;
            set => SetPropertyValue(nameof(Direction), ref direction, value);
        }

        /// <summary>
        /// An XPO reference to the owning header, persisted as the header's key in this record's
        /// row.
        /// </summary>
        [Association]
        public AccountingHeader AccountingHeader
        {
            get => accountingHeader;
            set => SetPropertyValue(nameof(AccountingHeader), ref accountingHeader, value);
        }

        /// <summary>
        /// The getter passes the cached object and both stored key fields to a helper. The setter
        /// passes the same three fields so the object and its class ID and ID change together. The
        /// change notification is raised under the name "Source".
        /// </summary>
        [DBEntityAssociation]
        [NonPersistent]
        public DBEntity Source
        {
            get => this.GetPropertyValue(ref source, ref sourceClassID, ref sourceID);
            set => this.SetPropertyValue(nameof(Source), ref source, ref sourceClassID, ref sourceID, value);
        }

        /// <summary>
        /// An XPO reference to a Terms object, persisted as that object's key.
        /// </summary>
        [Association]
        public Terms Terms
        {
            get => terms;
            set => SetPropertyValue(nameof(Terms), ref terms, value);
        }

        /// <summary>
        /// In-memory only, so the link is not restored when the record is reloaded; the persisted
        /// CostCenter string is stored separately.
        /// </summary>
        [NonPersistent]
        public _Mapping CostCenterLink
        {
            get => costCenterLink;
            set => SetPropertyValue(nameof(CostCenterLink), ref costCenterLink, value);
        }

        [NonPersistent]
        public _Mapping CostObjectLink
        {
            get => costObjectLink;
            set => SetPropertyValue(nameof(CostObjectLink), ref costObjectLink, value);
        }

        /// <summary>
        /// Like CostCenterLink, held only in memory and separate from the persisted DebitAccount
        /// string.
        /// </summary>
        [NonPersistent]
        public _Mapping DebitAccountLink
        {
            get => debitAccountLink;
            set => SetPropertyValue(nameof(DebitAccountLink), ref debitAccountLink, value);
        }

        [NonPersistent]
        public _Mapping CreditAccountLink
        {
            get => creditAccountLink;
            set => SetPropertyValue(nameof(CreditAccountLink), ref creditAccountLink, value);
        }
        #endregion
    }

    /// <summary>
    /// Also uses ParentTable mapping, so ExternalAccountNo becomes a column of the base mapping
    /// table rather than of a table of its own.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "FSM1")]
    public class Mapping : _Mapping
    {
        #region private members
        private string externalAccountNo;
        #endregion

        #region c'tos and services
        public Mapping(Session session) : base(session)
        {
        }
        #endregion

        #region public properties
        /// <summary>
        /// Stored in column "ExternalAccountNo" with a length of 10, the same length used by the
        /// record's account fields.
        /// </summary>
        [Persistent("ExternalAccountNo"), Size(10)]
        public string ExternalAccountNo
        {
            get => externalAccountNo;
            set => SetPropertyValue(nameof(ExternalAccountNo), ref externalAccountNo, value);
        }
        #endregion
    }
}
