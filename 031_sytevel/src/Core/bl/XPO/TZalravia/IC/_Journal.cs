/*
 * Declares the abstract persisted base for journal entities, mapped to the ICJOURNL table, with
 * only a constructor that passes on the session.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [Persistent("ICJOURNL")]
    [DBObjectType(ClassID = "53")]
    public abstract class _Journal
        : DBEntity
    {
        public _Journal(DevExpress.Xpo.Session session) : base(session) { }
    }
}
