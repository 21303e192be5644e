/*
 * Abstract module base with ClassID 711 for the classification kinds. It adds a private
 * association end that XPO uses to map the relationship with RS.Item.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.PF
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "711")]
    public abstract class _Classification : _Module
    {
        public _Classification(Session session) : base(session)
        {
        }

        #region Collection Access
        [Association]
        private XPCollection<RS.Item> _ClassificationOfCollection => GetCollection<RS.Item>(nameof(_ClassificationOfCollection));

        #endregion

    }
}
