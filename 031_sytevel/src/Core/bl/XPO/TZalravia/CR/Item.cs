/*
 * A receipt line priced from an item source. Setting ItemSource copies its caption, unit price and
 * tax rate; if the receipt has no company, it also takes the source's company or the default one.
 * Changes to price or quantity recompute the gross total and the tax it contains, then ask the
 * receipt to recalculate. New items get SigningFactor -1, the opposite sign to periphery items.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    using System;

    using DevExpress.Xpo;

    using global::sytevel.Core.bl.XPO.TZalravia.Attributes;
    using global::sytevel.Core.bl.XPO.TZalravia.CR;
    using global::sytevel.Core.bl.XPO.TZalravia.DI;

    [DBObjectType(ClassID = "331")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class Item : _Item
    {
        #region C-Tors

        public Item(Session session)
            : base(session)
        {
        }

        #endregion

        #region Protected Methods

        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            switch (propertyName)
            {
                case "PricePerUnit":
                case "Quantity":
                    this.Calculate();
                    break;
                case "ItemSource":
                    if (this.ItemSource != null)
                    {
                        this.Caption = this.ItemSource.Caption;
                        this.PricePerUnit = this.ItemSource.PricePerUnit;
                        this.TaxRate = this.ItemSource.TaxRate;
                        this.Calculate();
                    }

                    // Only fills a missing receipt company; an existing company is kept.
                    if (this.Receipt != null && this.Receipt.Company == null && this.ItemSource != null)
                    {
                        if (this.ItemSource.Company != null)
                        {
                            this.Receipt.Company = this.ItemSource.Company;
                        }
                        else
                        {
                            this.Receipt.Company = Company.GetDefaultCompany(this.Session);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tax is extracted from a gross total. Quantity 2 at 5.95 with rate 19 gives total 11.90,
        /// tax 11.90 / 119 * 19 = 1.90 and net 10.00. The local named for the exclusive amount
        /// holds that tax share. Without an ItemSource, all three amounts become 0.
        /// </summary>
        private void Calculate()
        {
            try
            {
                decimal? total = 0M;
                decimal? totalExclustiveTax = 0M;

                if (ItemSource != null)
                {
                    total = System.Math.Round(Convert.ToDecimal(this.Quantity) * this.PricePerUnit.Value, 2);
                    totalExclustiveTax = (total.Value / (Convert.ToDecimal(100.0) + Convert.ToDecimal(this.TaxRate.Value))) * Convert.ToDecimal(this.TaxRate.Value);
                }

                this.Tax = totalExclustiveTax;
                this.Total = total;
                this.TotalExclusiveTax = total - totalExclustiveTax;

                if (this.Receipt != null)
                {
                    // The receipt totals are refreshed after this item's amounts are set, so they
                    // include the new values.
                    this.Receipt.Calculate();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void Default()
        {
            try
            {
                base.Default();
                this.SigningFactor = -1;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
