/*
 * Offers Stapel objects filtered by Identity. The constructor sets a filter of Identity equal to
 * string.Empty. OnUpdateFilter replaces it with Identity not equal to string.Empty, but only when
 * the source entity is a KorrekturbelegAssistant; otherwise the current query and filter stay as
 * they are.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [NonPersistent]
    public class StapelContext : FilteredEntityContext<Stapel>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public StapelContext(Session session) : base(session)
        {
            this.ContextType = typeof(Stapel);
            this.Query = new XPQuery<Stapel>(this.Session);
            this.FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            // A null source entity, or one of another type, keeps the filter set in the
            // constructor.
            if (ContextSourceEntity != null && ContextSourceEntity.IsInstanceOf(typeof(KorrekturbelegAssistant)))
            {
                this.Query = new XPQuery<Stapel>(this.Session);
                this.FilterCriteria = CriteriaOperator.Parse("Identity != ?", string.Empty);
            }
        }
    }
}
