/*
 * Declares the abstract persisted base for transit item entities, mapped to the ICTITEMS table,
 * with only a constructor that passes on the session.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [Persistent("ICTITEMS")]
    [DBObjectType(ClassID = "55")]
    public abstract class _TransitItem
        : DBEntity
    {
        public _TransitItem(DevExpress.Xpo.Session session) : base(session) { }
    }
}
