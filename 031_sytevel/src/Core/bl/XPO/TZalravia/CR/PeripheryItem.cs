/*
 * A cash line on a receipt whose Total is set directly rather than priced from a source. Each
 * Total change asks the receipt to recalculate. On receipts without plain Item lines, it also
 * captions the line as a withdrawal or deposit by its signed total. New instances default to
 * SigningFactor 1 and ItemType Cash, which is what ClosingAssistant sums as cash.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    using System;
    using System.Linq;

    using DevExpress.Xpo;

    using global::sytevel.Core.bl.XPO.TZalravia.Attributes;
    using global::sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;

    [DBObjectType(ClassID = "333")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PeripheryItem : _Item
    {
        #region C-Tors

        public PeripheryItem(Session session)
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
                case "Total":
                    this.Calculate();
                    this.UpdateCaption();
                    break;
            }
        }

        private void Calculate()
        {
            try
            {
                if (this.Receipt != null)
                {
                    this.Receipt.Calculate();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected void UpdateCaption()
        {
            try
            {
                if (this.Receipt != null)
                {
                    // Only objects whose runtime type is exactly Item block the caption. With
                    // factor 1, a Total of -300 gives "Entnahme", +200 gives "Einlage", and zero
                    // or null leaves the caption unchanged.
                    if (this.Receipt.ItemSet.Where(i => i.GetType() == typeof(Item)).Count() == 0)
                    {
                        decimal? total = this.Total * this.SigningFactor;
                        if (total < 0)
                        {
                            this.Caption = "Entnahme";
                        }
                        else if (this.Total * this.SigningFactor > 0)
                        {
                            this.Caption = "Einlage";
                        }
                    }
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
                this.SigningFactor = 1;
                this.ItemType = ItemType.Cash;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
