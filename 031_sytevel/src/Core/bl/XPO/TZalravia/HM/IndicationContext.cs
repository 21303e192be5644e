/*
 * Non-persistent query context over Indication objects that does not allow new objects to be
 * created through it. It starts with a criterion on Identity, and the first filter update removes
 * that criterion.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using DevExpress.Data.Filtering;
  using DevExpress.Xpo;
  using sytevel.Common.Core.Xpo;
  using Attributes;

  [NonPersistent()]
  public class IndicationContext : FilteredEntityContext<Indication>
  {
    /// <summary>
    /// Clears the criterion completely, so after an update the query returns Indications without
    /// any filter.
    /// </summary>
    protected override void OnUpdateFilter()
    {
      this.FilterCriteria = null;
    }

    public IndicationContext(Session session) : base(session)
    {
      this.Query = new XPQuery<Indication>(this.Session);
      this.AllowNew = false;
      this.ContextType = typeof(Indication);
      // The initial criterion compares Identity with an empty-string parameter, and it stays in
      // force until OnUpdateFilter replaces it.
      this.FilterCriteria = CriteriaOperator.Parse($"{nameof(Indication.Identity)} = ?", string.Empty);
    }
  }
}
