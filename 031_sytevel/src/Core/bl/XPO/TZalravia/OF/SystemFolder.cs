/*
 * System folder type with class ID 212; it has only a placeholder field carrying the MEMBERSET set
 * attribute.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OF
{
  using Attributes;
  using DB;
  using DevExpress.Xpo;

  /// <summary>
  /// Systemordner
  /// </summary>
  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "212")]
  public class SystemFolder : _Abstract
  {
    /// <summary>
    /// Holds no data and carries the MEMBERSET DBSet attribute in place of a member collection.
    /// </summary>
    [DBSet("MEMBERSET", 0)]
    protected string memberSetDummy = string.Empty;

    public SystemFolder(Session session) : base(session)
    {
    }
  }
}
