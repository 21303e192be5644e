/*
 * Defines the abstract base for item sources, the entries that items on a receipt are taken from.
 * They are stored in the CRSOURCE table. A source holds a caption, default unit price, tax rate,
 * expense and revenue account numbers, and flags that control editing and activity. A source
 * belongs to a Company and optionally to a cash assistant. _Item reads IsPriceEditable whenever an
 * ItemSource is assigned to it.
 */
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DevExpress.Xpo;
using System;
using sytevel.Core.bl.XPO.TZalravia.Extensions;

#pragma warning disable 1591

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    /// <summary>
    /// Subclasses such as ThirdPartyItemSource use ParentTable mapping, so they share this table
    /// and differ only by their own ClassID.
    /// </summary>
    [Persistent("CRSOURCE"), DBObjectType(ClassID = "34")]
    public abstract class _ItemSource : DBEntity
    {
        #region private
        private string caption;
        private decimal? pricePerUnit;
        private double? taxRate;
        private bool? isQuantityEditable;
        private bool? isRegistered;
        private bool? isPriceEditable;
        private string userKey;
        private string expenseAccountNo;
        private string revenueAccountNo;
        private bool? isInactive;
        private DBEntity reference;
        private Individual cashAssistant;
        private Company company;
        #endregion

        #region constructor
        public _ItemSource(Session session)
            : base(session)
        {

        }
        #endregion

        #region Properties

        [Persistent("Caption"), Size(40)]
        public String Caption
        {
            get { return caption; }
            set { SetPropertyValue("Caption", ref caption, value); }
        }

        [Persistent("PricePerUnit")]
        public decimal? PricePerUnit
        {
            get { return pricePerUnit; }
            set { SetPropertyValue("PricePerUnit", ref pricePerUnit, value); }
        }

        [Persistent("TaxRate")]
        public double? TaxRate
        {
            get { return taxRate; }
            set { SetPropertyValue("TaxRate", ref taxRate, value); }
        }

        [Persistent("QuantityEditable")]
        public bool? IsQuantityEditable
        {
            get { return isQuantityEditable; }
            set { SetPropertyValue("IsQuantityEditable", ref isQuantityEditable, value); }
        }

        /// <summary>
        /// The column name is spelled "Registred" and must stay as it is to match the existing
        /// column.
        /// </summary>
        [Persistent("Registred")]
        public bool? IsRegistered
        {
            get { return isRegistered; }
            set { SetPropertyValue("IsRegistered", ref isRegistered, value); }
        }

        /// <summary>
        /// _Item locks its PricePerUnit unless this is true. A null value therefore behaves like
        /// false.
        /// </summary>
        [Persistent("PriceEditable")]
        public bool? IsPriceEditable
        {
            get { return isPriceEditable; }
            set { SetPropertyValue("IsPriceEditable", ref isPriceEditable, value); }
        }

        [Persistent("UserKey"), Size(10)]
        public string UserKey
        {
            get { return userKey; }
            set { SetPropertyValue("UserKey", ref userKey, value); }
        }

        /// <summary>
        /// Both account numbers use ten characters, the same width as _Item.AccountNo.
        /// </summary>
        [Persistent("ExpenseAccountNo"), Size(10)]
        public string ExpenseAccountNo
        {
            get { return expenseAccountNo; }
            set { SetPropertyValue("ExpenseAccountNo", ref expenseAccountNo, value); }
        }

        [Persistent("RevenueAccountNo"), Size(10)]
        public string RevenueAccountNo
        {
            get { return revenueAccountNo; }
            set { SetPropertyValue("RevenueAccountNo", ref revenueAccountNo, value); }
        }

        [Persistent("Inactive")]
        public bool? IsInactive
        {
            get { return isInactive; }
            set { SetPropertyValue("IsInactive", ref isInactive, value); }
        }

        /// <summary>
        /// This reference is marked NonPersistent, so it is lost when the object is reloaded.
        /// </summary>
        [NonPersistent]
        public DBEntity Reference
        {
            get { return reference; }
            set { SetPropertyValue<DBEntity>("Reference", ref reference, value); }
        }

        /// <summary>
        /// The explicit association name must be the same on the Individual side for XPO to pair
        /// the two ends.
        /// </summary>
        [Association("CRItemSource-CashAssistant")]
        public Individual CashAssistant
        {
            get { return cashAssistant; }
            set { SetPropertyValue("CashAssistant", ref cashAssistant, value); }
        }

        [Association]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        #endregion

        #region overrides
        #region protected
        protected override void Default()
        {
            try
            {
                base.Default();

                // New sources start with a zero price and tax rate. Quantity is editable, the
                // source is not registered, and the price is not editable, so items taken from a
                // new source get a locked price.
                this.PricePerUnit = default(decimal);

                this.TaxRate = default(double);

                this.IsQuantityEditable = true;

                this.IsRegistered = false;

                this.IsPriceEditable = false;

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
