/*
 * Supplies the HPNSuchwort choices named by EntityContext on HPN.Suchworte and
 * HPNSuchwortMapping.Suchwort, querying search words through the given session.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Extensions;

namespace sytevel.Common.Stammdatendienst.Model
{
    [NonPersistent]
    public class HPNSuchwortContext : EntityContext<HPNSuchwort>
    {
        #region Constructor(s)

        public HPNSuchwortContext(Session session) : base(session) 
        {
            this.Query = new XPQuery<HPNSuchwort>(base.Session);
            // Allows new search words to be created from this context as well as existing ones
            // chosen.
            this.AllowNew = true;
        }

        #endregion
    }
}
