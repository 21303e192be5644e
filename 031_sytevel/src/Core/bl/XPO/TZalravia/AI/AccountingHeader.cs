/*
 * Defines an accounting header row that groups accounting records by direction and company, stored
 * through DevExpress XPO. The header is tracked through its transfer: IsTransferred marks whether
 * it is still open, and TransferDate is kept in a fourteen-character text column.
 * AccountingInterface.CreateHeader looks up the open header for a direction and company and fills
 * in a new one when none exists. Records attach to a header through the private association
 * collection.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using System.Diagnostics.CodeAnalysis;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using System;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using NLog;
using System.Globalization;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
    /// <summary>
    /// ParentTable inheritance stores these rows in the table of the base class rather than in a
    /// separate table.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "FH1")]
    public class AccountingHeader : _AccountingHeader
    {
        #region private
        private int? headerNumber;
        private Direction direction;
        private int? accRecords;
        private string transferDateAsString;
        private bool? isTransferred;
        private DateTime? dateFrom;
        private DateTime? dateUntil;
        private Company company;
        #endregion

        #region constructor
        public AccountingHeader(Session session)
            : base(session)
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// CreateHeader fills this from the next header number that Preferences returns for the
        /// header's direction.
        /// </summary>
        [Persistent("HeaderNumber")]
        public int? HeaderNumber
        {
            get { return headerNumber; }
            set { SetPropertyValue("HeaderNumber", ref headerNumber, value); }
        }

        /// <summary>
        /// The enum is stored as text through EnumStringValueConverter, in a column sized to one
        /// character.
        /// </summary>
        [Persistent("Direction"), Size(1), ValueConverter(typeof(EnumStringValueConverter<Direction>))]
        public Direction Direction
        {
            get { return direction; }
            set { SetPropertyValue("Direction", ref direction, value); }
        }

        /// <summary>
        /// CreateHeader sets this to 0 on a new header. Nothing in this class updates it as records
        /// are added.
        /// </summary>
        [Persistent("AccRecords")]
        public int? AccRecords
        {
            get { return accRecords; }
            set { SetPropertyValue("AccRecords", ref accRecords, value); }
        }

        /// <summary>
        /// This is the column that actually holds the transfer date. It is private so that callers
        /// go through TransferDate.
        /// </summary>
        [Persistent("TransferDate"), Size(14)]
        private string TransferDateAsString
        {
            get { return transferDateAsString; }
            set { SetPropertyValue<string>("TransferDateAsString", ref transferDateAsString, value); }
        }

        [NonPersistent]
        public DateTime? TransferDate
        {
            get
            {
                // A null or empty column reads as "no transfer date".
                if (string.IsNullOrEmpty(TransferDateAsString))
                    return null;

                // ParseExact throws FormatException if the stored text is not exactly fourteen
                // digits laid out as year, month, day, hour, minute and second.
                return DateTime.ParseExact(TransferDateAsString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            set
            {
                String valueAsString = null;
                if (value.HasValue)
                {
                    valueAsString = value.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }

                // The comparison uses the formatted text, and the format stops at whole seconds.
                // Two values that differ only below a second therefore count as equal, and nothing
                // changes.
                if (TransferDateAsString != valueAsString)
                {
                    TransferDateAsString = valueAsString;
                    // The call to the private setter raises a change only for
                    // TransferDateAsString. This second notification lets anything bound to
                    // TransferDate see the update as well.
                    OnChanged("TransferDate");
                }
            }
        }

        /// <summary>
        /// CreateHeader matches only headers where this is false. A header whose value is null is
        /// never reused as the open header.
        /// </summary>
        [Persistent("TransferStatus")]
        public bool? IsTransferred
        {
            get { return isTransferred; }
            set
            {
                SetPropertyValue("IsTransferred", ref isTransferred, value);
            }
        }

        /// <summary>
        /// Both range bounds map to date-typed columns. CreateHeader leaves them null.
        /// </summary>
        [Persistent("DateFrom"), DbType("date")]
        public DateTime? DateFrom
        {
            get { return dateFrom; }
            set { SetPropertyValue("DateFrom", ref dateFrom, value); }
        }

        [Persistent("DateUntil"), DbType("date")]
        public DateTime? DateUntil
        {
            get { return dateUntil; }
            set { SetPropertyValue("DateUntil", ref dateUntil, value); }
        }

        /// <summary>
        /// CreateHeader filters on this, so that each company has its own open header for each
        /// direction.
        /// </summary>
        [Association]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// Gets the AccountingHeaderCollectionOfAccountingRecords.
        /// </summary>
        /// <value>The AccountingHeaderCollectionOfAccountingRecords as XPCollection AccountingRecord.</value>
        [Association]
        private XPCollection<AccountingRecord> _AccountingHeaderCollectionOfAIAccountingRecords
        {
            get
            {
                // The name passed to GetCollection must match the property name, or XPO cannot
                // resolve the association.
                return GetCollection<AccountingRecord>("_AccountingHeaderCollectionOfAIAccountingRecords");
            }
        }
        #endregion

        #region overrides
        #region protected
        protected override void Default()
        {
            try
            {
                base.Default();
                // New headers start out assigned to the company that Company.GetDefaultCompany
                // returns for this session.
                this.Company = Company.GetDefaultCompany(this.Session, false);
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        #endregion
        #endregion
    }
}
