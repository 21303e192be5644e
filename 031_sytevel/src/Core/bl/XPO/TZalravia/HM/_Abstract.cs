/*
 * Abstract root of the HM classes; it maps to the table HMMAIN, which subclasses with ParentTable
 * inheritance share.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;
  using DB;

  [PersistentAttribute("HMMAIN")]
  [DBObjectType(ClassID = "HM")]
  public abstract class _Abstract : DBEntity
  {
    public _Abstract(Session session) : base(session)
    {
    }
  }
}
