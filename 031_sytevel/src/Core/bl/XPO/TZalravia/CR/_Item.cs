/*
 * Defines a line item of a receipt, stored in the CRITEMS table. It holds caption, quantity,
 * amounts, tax rate, currency and account number. An item links to its Receipt and its ItemSource
 * through XPO associations. It can also point to an arbitrary entity, ItemCargo, kept as two text
 * keys. Choosing an ItemSource decides whether PricePerUnit can be edited, and Default starts a
 * new item at zero amounts and a quantity of one.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [Persistent("CRITEMS")]
    [DBObjectType(ClassID = "33")]
    public abstract class _Item : DBEntity
    {
        /// <summary>
        /// Field widths follow the column sizes declared below. Caption takes 40 characters and
        /// AccountNo takes 10.
        /// </summary>
        private string caption;
        private double? quantity;
        private decimal? total;
        private decimal? tax;
        private decimal? totalExclusiveTax;
        private decimal? pricePerUnit;
        private ItemType itemType;
        private int? signingFactor;
        private Currency currency;
        private string accountNo;
        private double? taxRate;
        private string itemCargoClassID;
        private String itemCargoID;
        /// <summary>
        /// This caches the resolved ItemCargo object. itemCargoClassID and itemCargoID above are
        /// what actually get saved.
        /// </summary>
        private DBEntity itemCargo;
        private Receipt receipt;
        private ItemSource itemSource;

        public _Item(Session session)
            : base(session)
        {

        }

        #region Properties

        [Persistent("Caption"), Size(40)]
        public String Caption
        {
            get { return caption; }
            set { SetPropertyValue("Caption", ref caption, value); }
        }

        [Persistent("Quantity")]
        public double? Quantity
        {
            get { return quantity; }
            set { SetPropertyValue("Quantity", ref quantity, value); }
        }

        [Persistent("Total")]
        public decimal? Total
        {
            get { return total; }
            set { SetPropertyValue("Total", ref total, value); }
        }

        /// <summary>
        /// Gets or sets the tax value.
        /// </summary>
        /// <remarks>Represents field in database.</remarks>
        [Persistent("Tax")]
        public decimal? Tax
        {
            get { return tax; }
            set { SetPropertyValue("Tax", ref tax, value); }
        }

        /// <summary>
        /// Gets or sets the total exclusive of tax.
        /// </summary>
        /// <remarks>Represents field in database.</remarks>
        [Persistent("TotalExclusiveTax")]
        public decimal? TotalExclusiveTax
        {
            get { return totalExclusiveTax; }
            set { SetPropertyValue("TotalExclusiveTax", ref totalExclusiveTax, value); }
        }

        [Persistent("PricePerUnit")]
        public decimal? PricePerUnit
        {
            get { return pricePerUnit; }
            set { SetPropertyValue("PricePerUnit", ref pricePerUnit, value); }
        }

        /// <summary>
        /// ItemType is stored as text in a two-character column. Currency below is stored the same
        /// way, in three characters.
        /// </summary>
        [Persistent("ItemType"), Size(2),
        ValueConverter(typeof(EnumStringValueConverter<ItemType>))]
        public ItemType ItemType
        {
            get { return itemType; }
            set { SetPropertyValue("ItemType", ref itemType, value); }
        }

        [Persistent("SigningFactor")]
        public int? SigningFactor
        {
            get { return signingFactor; }
            set { SetPropertyValue("SigningFactor", ref signingFactor, value); }
        }

        [Persistent("Currency"), Size(3),
        ValueConverter(typeof(EnumStringValueConverter<Currency>))]
        public Currency Currency
        {
            get { return currency; }
            set { SetPropertyValue("Currency", ref currency, value); }
        }

        [Persistent("AccountNo"), Size(10)]
        public String AccountNo
        {
            get { return accountNo; }
            set { SetPropertyValue("AccountNo", ref accountNo, value); }
        }

        [Persistent("TaxRate")]
        public double? TaxRate
        {
            get { return taxRate; }
            set { SetPropertyValue("TaxRate", ref taxRate, value); }
        }

        /// <summary>
        /// This holds the class id half of the ItemCargo reference, eight characters wide, in the
        /// _ItemCargo column.
        /// </summary>
        [Persistent("_ItemCargo"), Size(8)]
        private string ItemCargoClassID
        {
            get { return itemCargoClassID; }
            set { SetPropertyValue("ItemCargoClassID", ref itemCargoClassID, value); }
        }

        /// <summary>
        /// This holds the object id half of the ItemCargo reference, twelve characters wide.
        /// </summary>
        [Persistent("ItemCargo"), Size(12)]
        private string ItemCargoID
        {
            get { return itemCargoID; }
            set { SetPropertyValue("ItemCargoID", ref itemCargoID, value); }
        }

        [DBEntityAssociation]
        [NonPersistent]
        public DBEntity ItemCargo
        {
            // The cached object and both key fields are passed by reference, so the extension
            // methods can read and write all three together.
            get { return this.GetPropertyValue(ref itemCargo, ref itemCargoClassID, ref itemCargoID); }
            set { this.SetPropertyValue<DBEntity>("ItemCargo", ref itemCargo, ref itemCargoClassID, ref itemCargoID, value); }
        }

        [Association()]
        public Receipt Receipt
        {
            get { return receipt; }
            set { SetPropertyValue("Receipt", ref receipt, value); }
        }

        [Association()]
        public ItemSource ItemSource
        {
            get { return itemSource; }
            set { SetPropertyValue("ItemSource", ref itemSource, value); }
        }
        #endregion

        #region overrides
        #region protected
        /// <summary>
        /// Runs after every property change, but acts only when ItemSource is set to a non-null
        /// source.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            if (propertyName == "ItemSource" && ItemSource != null)
            {
                // A null IsPriceEditable counts as not editable. The price is locked unless the
                // source explicitly allows editing.
                if (ItemSource.IsPriceEditable == false || ItemSource.IsPriceEditable == null)
                {
                    // Clearing ItemSource to null keeps whatever read-only state was set last. A
                    // later change to the source's own IsPriceEditable is not picked up here.
                    this.SetPropertyReadOnly("PricePerUnit", true);
                }
                else
                    if (ItemSource.IsPriceEditable == true)
                {
                    this.SetPropertyReadOnly("PricePerUnit", false);
                }
            }

        }
        protected override void Default()
        {
            try
            {
                base.Default();

                // All money amounts and the tax rate start at zero rather than null. No value here
                // is derived from the quantity or the price.
                this.Total = default(decimal);

                this.Tax = default(decimal);

                this.TotalExclusiveTax = default(decimal);

                this.TaxRate = default(double);

                this.PricePerUnit = default(decimal);

                // A new item starts as one unit with a signing factor of 1.
                this.Quantity = (double)1;

                this.SigningFactor = 1;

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
