/*
 * A catalog source from which Item copies its caption, price and tax rate. Default and OnLoading
 * both point Reference at the object itself, so new and loaded instances behave alike; on load
 * this happens before base.OnLoading runs. The private association collection links the source to
 * the items created from it.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    using System;

    using DevExpress.Xpo;

    using global::sytevel.Core.bl.XPO.TZalravia.Attributes;

    [DBObjectType(ClassID = "341")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ItemSource : _ItemSource
    {
        #region C-Tors

        public ItemSource(Session session)
            : base(session)
        {
        }

        #endregion

        #region Association Lists

        [Association]
        private XPCollection<_Item> _ItemSourceCollectionOfCRItems { get { return GetCollection<_Item>("_ItemSourceCollectionOfCRItems"); } }

        #endregion

        #region Protected Methods

        protected override void Default()
        {
            try
            {
                base.Default();
                this.Reference = this;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnLoading()
        {
            try
            {
                this.Reference = this;
                base.OnLoading();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
