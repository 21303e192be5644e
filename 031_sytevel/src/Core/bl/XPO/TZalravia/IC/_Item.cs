/*
 * Declares the abstract persisted base for item entities, mapped to the ICITEMS table, with only a
 * constructor that passes on the session.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [Persistent("ICITEMS")]
    [DBObjectType(ClassID = "52")]
    public abstract class _Item
        : DBEntity
    {
        public _Item(DevExpress.Xpo.Session session) : base(session) { }
    }
}
