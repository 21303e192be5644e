/*
 * Entity context that lists InvoiceCase records for a source entity. The constructor installs a
 * placeholder filter on Identity, and OnUpdateFilter narrows both the LINQ Query and the string
 * FilterCriteria to the cases of the source's invoice. Query and FilterCriteria are replaced
 * together so both describe the same set.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using System.Linq;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [NonPersistent]
    public class AbrechnungsbelegContext : FilteredEntityContext<InvoiceCase>
    {
        public AbrechnungsbelegContext(Session session) : base(session)
        {
            AllowNew = false;
            ContextType = typeof(InvoiceCase);

            Query = new XPQuery<InvoiceCase>(Session);
            FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            // Korrekturbeleg is tested first and resolves through its Rechnung. A source of any
            // other type, or no source, leaves the previous Query and filter in place.
            if (ContextSourceEntity != null && ContextSourceEntity.IsInstanceOf(typeof(Korrekturbeleg)))
            {
                var korrekturBeleg = ContextSourceEntity as Korrekturbeleg;
                Query = new XPQuery<InvoiceCase>(Session).Where(beleg => beleg.Invoice == korrekturBeleg.Rechnung);
                FilterCriteria = CriteriaOperator.Parse("Invoice = ?", korrekturBeleg.Rechnung?.Identity);
            }
            else if (ContextSourceEntity != null && ContextSourceEntity.IsInstanceOf(typeof(Invoice)))
            {
                var rechnung = ContextSourceEntity as Invoice;
                Query = new XPQuery<InvoiceCase>(Session).Where(beleg => beleg.Invoice == rechnung);
                FilterCriteria = CriteriaOperator.Parse("Invoice = ?", rechnung?.Identity);
            }
        }
    }
}
