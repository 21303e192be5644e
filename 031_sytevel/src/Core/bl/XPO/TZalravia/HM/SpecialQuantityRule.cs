/*
 * Persistent rule that pairs a rule number with a maximum quantity, stored in the shared HM table.
 * Both values are nullable, so either can remain unset.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM5")]
  public class SpecialQuantityRule : _Abstract
  {
    private int? maxQuantity;
    private int? ruleNo;

    #region fields & properties
    /// <summary>
    /// Null means that no maximum is recorded.
    /// </summary>
    [PersistentAttribute("MaxQuantity")]
    public int? MaxQuantity
    {
      get { return this.maxQuantity; }
      set { SetPropertyValue<int?>(nameof(this.MaxQuantity), ref this.maxQuantity, value); }
    }

    [PersistentAttribute("RuleNo")]
    public int? RuleNo
    {
      get { return this.ruleNo; }
      set { SetPropertyValue<int?>(nameof(this.RuleNo), ref this.ruleNo, value); }
    }
    #endregion

    public SpecialQuantityRule(Session session) : base(session)
    {
    }
  }
}
