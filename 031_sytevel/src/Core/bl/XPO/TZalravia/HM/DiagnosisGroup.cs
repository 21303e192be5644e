/*
 * Entry type that groups indications through a one-to-many association.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM23")]
  public class DiagnosisGroup : _Entry
  {
    /// <summary>
    /// The other side of Indication.DiagnosisGroup: it lists every indication whose DiagnosisGroup
    /// points at this group.
    /// </summary>
    [Association]
    public XPCollection<Indication> Indikationen
    {
      get { return GetCollection<Indication>(nameof(this.Indikationen)); }
    }


    public DiagnosisGroup(Session session) : base(session)
    {
    }
  }
}
