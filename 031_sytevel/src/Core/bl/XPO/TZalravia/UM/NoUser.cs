/*
 * An Admin subtype marked non-persistent, so XPO stores no rows for it.
 */
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.UM
{
    [NonPersistent()]
    public class NoUser : Admin
    {
        public NoUser(Session session) : base(session)
        {
        }
    }
}
