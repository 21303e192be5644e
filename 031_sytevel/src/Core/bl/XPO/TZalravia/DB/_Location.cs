/*
 * Abstract XPO base entity mapped to the DBLOCATN table under class ID ZL0, adding nothing beyond
 * DBEntity's session constructor.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB {

    [Persistent("DBLOCATN")]
    [DBObjectType(ClassID = "ZL0")]
    public abstract class _Location : DBEntity {
        public _Location(Session session) : base(session) { }
    }

}
