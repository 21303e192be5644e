/*
 * Holds one row of the closing summary: the signed total, tax and net amount that ClosingAssistant
 * collected for one item type, plus the tax rate of that type's first item. Instances are never
 * saved and live only in ClosingAssistant's non-loading collection. SetReadOnly locks ItemType and
 * the three amounts but leaves TaxRate editable.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    using DevExpress.Xpo;

    using global::sytevel.Common.Core.Xpo;
    using e = global::sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;

    [NonPersistent]
    public sealed class ClosingResultItem : DBEntity
    {
        #region C-Tors

        public ClosingResultItem(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        [NonPersistent]
        public e.ItemType ItemType
        {
            get;
            set;
        }

        /// <summary>
        /// A signed sum, so withdrawals reduce it.
        /// </summary>
        [NonPersistent]
        public decimal? Total
        {
            get;
            set;
        }

        [NonPersistent]
        public decimal? TotalExclusiveTax
        {
            get;
            set;
        }

        [NonPersistent]
        public decimal? Tax
        {
            get;
            set;
        }

        [NonPersistent]
        public double? TaxRate
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        public void SetReadOnly(bool isReadOnly)
        {
            this.SetPropertyReadOnly("ItemType", isReadOnly);
            this.SetPropertyReadOnly("Total", isReadOnly);
            this.SetPropertyReadOnly("TotalExclusiveTax", isReadOnly);
            this.SetPropertyReadOnly("Tax", isReadOnly);
        }

        #endregion

    }
}
