/*
 * Entry type with class ID HM22 whose rows are stored in the table of its parent class.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM22")]
  public class Chapter : _Entry
  {

    public Chapter(Session session) : base(session)
    {
    }
  }
}
