/*
 * Abstract root of the folder and document classes; it maps to the table OFMAIN and provides the
 * Caption shared by all of them.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OF
{
  using System.Security;
  using sytevel.Common.Core.Xpo.Attributes;
  using Attributes;
  using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
  using DB;
  using DevExpress.Xpo;

  /// <summary>
  /// Ordner-Client-Hauptklasse
  /// </summary>
  [PersistentAttribute("OFMAIN")]
  [DBObjectType(ClassID = "2")]
  public abstract class _Abstract : DBEntity
  {
    private string caption;
    /// <summary>
    /// Limited to 60 characters; it is also exported under the label Bezeichnung.
    /// </summary>
    [DSGVOExport("Bezeichnung")]
    [PersistentAttribute(nameof(Caption))]
    [Size(size: 60)]
    public string Caption
    {
      get { return this.caption; }
      set { SetPropertyValue<string>(nameof(this.Caption), ref this.caption, value); }
    }

    public _Abstract(Session session) : base(session)
    {
    }
  }
}
