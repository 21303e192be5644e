/*
 * Provides a non-persistent, filtered context over Company records for one session. It lists only
 * companies whose IsInactive is false and forbids adding new ones.
 */
using System.Linq;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [NonPersistent]
    public class CompanyContext : FilteredEntityContext<Company>
    {
        
        public CompanyContext(Session session) : base(session) {
            // A null IsInactive does not equal false, so such companies are left out as well.
            Query = new XPQuery<Company>(Session).Where(c => c.IsInactive == false);
            AllowNew = false;
            ContextType = typeof(Company);
            FilterCriteria = CriteriaOperator.Parse(@"Identity = ?", string.Empty);
            
        }

        protected override void OnUpdateFilter()
        {
            // The Identity criterion set in the constructor holds only until this runs; after that
            // no filter criteria apply.
            FilterCriteria = null;
        }

        
    }
}
