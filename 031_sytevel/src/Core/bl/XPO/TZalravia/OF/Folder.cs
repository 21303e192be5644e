/*
 * Document folder that sits under a RootFolder and holds _Document members through the MEMBERSET
 * association. A cached, obsolete Documents query also finds UploadDocuments whose Parent equals
 * this folder's UOID, excluding those with Imported or Error status. GetDocuments reloads both
 * sources and merges them into one collection. AddDocument creates a typed document in the
 * folder's session and attaches it through Parent.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OF
{
  using System;
  using System.Collections.Generic;
  using System.ServiceModel.Description;
  using DevExpress.Data.Filtering;
  using DevExpress.Xpo;
  using sytevel.Common.Core;
  using sytevel.Common.Core.Xpo;
  using Attributes;
  using DB;
  using DB.Enumerations;

  /// <summary>
  /// Folder object
  /// </summary>
  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "21")]
  public class Folder : _Abstract
  {
    /// <summary>
    /// Cache for the Documents query; it is built on first access and reused afterwards.
    /// </summary>
    private XPCollection<UploadDocument> documents;

    [System.Obsolete("Do not use this Property. Only for Backwardcompatibility available.")]
    [NonPersistent]
    public XPCollection<UploadDocument> Documents
    {
      get
      {
        if (this.documents == null)
        {
          CriteriaOperator criteria;

          // The LINQ expression is turned into an XPO criterion so that the collection is filtered
          // by the database query.
          criteria = XPQuery<UploadDocument>.TransformExpression(this.Session, document => document.Parent == this.UOID && document.DocumentStatus != DocumentStatus.Imported && document.DocumentStatus != DocumentStatus.Error);
          this.documents = new XPCollection<UploadDocument>(this.Session, criteria);
        }

        return this.documents;
      }
    }

    private RootFolder parent;

    [Association]
    public RootFolder Parent
    {
      get { return this.parent; }
      set { SetPropertyValue<RootFolder>(nameof(this.Parent), ref this.parent, value); }
    }

    [Association]
    [DBSet("MEMBERSET", 0)]
    public XPCollection<_Document> Members
    {
      get { return GetCollection<_Document>(nameof(this.Members)); }
    }

    [Obsolete("Do not use this Method. Only for Backwardcompatibility available.")]
    public XPCollection<XPBaseEntity> GetDocuments()
    {
      // Created with loading turned off, so the collection holds only what AddRange puts into it
      // and does not query on its own.
      var retVal = new XPCollection<XPBaseEntity>(this.Session, false);

      try
      {
        // Both sources are reloaded first, so the merged collection reflects the current database
        // state rather than cached contents.
        this.Members.Reload();
        this.Documents.Reload();

        // Members come first, then Documents; an object found by both queries appears twice.
        retVal.AddRange(this.Members);
        retVal.AddRange(this.Documents);
      }
      catch (Exception)
      {
        throw;
      }

      return (retVal);
    }

    public Folder(Session session) : base(session) { }

    /// <summary>
    /// Erzeugt ein neues Dokumentenobjekt und fügt es der Mitgliedersammlung hinzu.
    /// </summary>
    public TDocument AddDocument<TDocument>()
      where TDocument : _Document
    {
      TDocument retVal = default;

      try
      {
        retVal = (TDocument)Activator.CreateInstance(typeof(TDocument), this.Session);
        if (retVal == null)
        {
          throw new InvalidOperationException($"Das Dokument vom Typ '{typeof(TDocument)}' konnte nicht instanziert werden.");
        }
        retVal.Parent = this;
      }
      catch (Exception)
      {
        throw;
      }
      return retVal;
    }

    protected override string GetImageSourceString()
    {
      return "Images.Default.folder.folder";
    }
  }
}
