/*
 * Top-level folder that holds Folder objects through MEMBERSET and is linked one-to-one to a
 * _NoName owner through that owner's Cabinet property. Documents flattens the documents of all
 * member folders for the DSGVO export. The Parent setter keeps both sides of the one-to-one link
 * consistent by hand.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OF
{
  using System.Collections.Generic;
  using DevExpress.Data.Filtering;
  using DevExpress.Xpo;
  using DevExpress.Data.Filtering.Helpers;
  using sytevel.Common.Core;
  using sytevel.Common.Core.Xpo.Attributes;
  using sytevel.Core.bl.XPO.TZalravia.DI;
  using Attributes;
  using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;

  /// <summary>
  /// Wurzelordner
  /// </summary>
  [DSGVOExport(caption: "Ablage")]
  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "211")]
  public class RootFolder : _Abstract
  {
    private _NoName parent;

    [DSGVOExport("Dokumente")]
    [NonPersistent()]
    public List<_Document> Documents
    {
      // Builds a new list on each read by walking each member folder's Members in order, so
      // changes are not written back.
      get
      {
        var retVal = new List<_Document>();

        foreach (Folder folder in Members)
        {
          foreach (_Document document in folder.Members)
          {
            retVal.Add(document);
          }
        }
        return retVal;
      }
    }

    [DBOneToOneAssociation]
    public _NoName Parent
    {
      get { return this.parent; }
      set
      {
        // Returning early when the value is unchanged keeps the mutual assignment with Cabinet
        // from repeating.
        if (this.parent == value)
          return;
        _NoName oldParent = this.parent;
        this.parent = value;

        // While XPO loads the object only the field is set; the other side and change notification
        // are skipped so that loading does not produce edits.
        if (this.IsLoading)
          return;

        // The old owner is detached only if its Cabinet still points here, so an owner already
        // moved to another root folder is left alone.
        if (oldParent != null && oldParent.Cabinet == this)
          oldParent.Cabinet = null;

        if (this.parent != null)
        {
          this.parent.Cabinet = this;
        }

        OnChanged("Parent");
      }
    }

    [DBSet("MEMBERSET", 0)]
    [Association()]
    public XPCollection<Folder> Members
    {
      get { return GetCollection<Folder>(nameof(Members)); }
    }

    /// <summary>
    /// Setting Parent adds the new folder to Members through the association; the folder is not
    /// saved here.
    /// </summary>
    public Folder AddFolder(string caption)
    {
      return new Folder(this.Session) { Parent = this, Caption = caption };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RootFolder"/> class.
    /// </summary>
    public RootFolder(Session session) : base(session)
    {
    }
  }
}
