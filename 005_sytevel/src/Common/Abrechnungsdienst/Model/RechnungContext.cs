/*
 * Supplies Invoice objects by setting the context query to every invoice in the given session,
 * with no filter of its own.
 */
using DevExpress.Xpo;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [NonPersistent]
    public class RechnungContext : EntityContext<Invoice>
    {
        public RechnungContext(Session session) : base(session)
        {
            Query = new XPQuery<Invoice>(Session);
        }
    }
}
