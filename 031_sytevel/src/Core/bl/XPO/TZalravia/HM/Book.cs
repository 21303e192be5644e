/*
 * Entry type with class ID HM21 whose rows are stored in the table of its parent class.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM21")]
  public class Book : _Entry
  {
    public Book(Session session) : base(session)
    {
    }
  }
}
