/*
 * Abstract XPO base entity mapped to the DBLOCMAP table under class ID ZL1, adding nothing beyond
 * DBEntity's session constructor.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB {
    [Persistent("DBLOCMAP")]
    [DBObjectType(ClassID = "ZL1")]
    public abstract class _LocationMapping : DBEntity {
        public _LocationMapping(Session session) : base(session) { }
    }
}
