/*
 * Abstract base for stored documents whose file content is kept in an associated Storage object.
 * CreateFromFile and CreateFromTemplate fill an empty storage from a disk file. Open locks the
 * record, writes the content to a work file and hands it to a FileControl. OnSaving then copies
 * the work file back into storage, unlocks the record and releases the FileControl. The
 * fileControl field is the state shared between Open and OnSaving.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OF
{
  using System;
  using System.IO;
  using sytevel.Common.Core.Xpo.Attributes;
  using Attributes;
  using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
  using DB;
  using DevExpress.Xpo;
  using IC;
  using Storage;

  [DSGVOExport(caption: "Dokument")]
  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "22")]
  public abstract class _Document : _Abstract
  {
    /// <summary>
    /// Set by Open and cleared at the end of OnSaving; while it is non-null, a save copies the work
    /// file back into storage.
    /// </summary>
    protected IFileControl fileControl;
    private string extension;
    private string clsid;
    private int? storage;
    private DateTime? creationDate;
    private bool isReadOnly;
    private DateTime? lastModified;
    private Folder parent;
    private Storage storageObject;
    /// <summary>
    /// Holds no data and carries the SHORTCUTSET DBSet attribute.
    /// </summary>
    [DBSet("SHORTCUTSET", 0)]
    protected string shortCutSetDummy = string.Empty;

    #region dbfields

    [PersistentAttribute("Extension")]
    [Size(size: 255)]
    public string Extension
    {
      get { return this.extension; }
      set { SetPropertyValue<string>(nameof(this.Extension), ref this.extension, value); }
    }

    [PersistentAttribute("Clsid")]
    [Size(size: 38)]
    public string Clsid
    {
      get { return this.clsid; }
      set { SetPropertyValue<string>(nameof(this.Clsid), ref this.clsid, value); }
    }

    [PersistentAttribute("Storage")]
    public int? Storage
    {
      get { return this.storage; }
      set { SetPropertyValue<int?>(nameof(this.Storage), ref this.storage, value); }
    }

    [PersistentAttribute("CreationDate")]
    [DbType("date")]
    public DateTime? CreationDate
    {
      get { return this.creationDate; }
      protected set { SetPropertyValue<DateTime?>(nameof(this.CreationDate), ref this.creationDate, value); }
    }

    #endregion

    #region nondbFields
    /// <summary>
    /// Not persisted; LockDocument sets it to true when the record lock could not be taken.
    /// </summary>
    [NonPersistent()]
    public bool IsReadOnly
    {
      get { return this.isReadOnly; }
      set { SetPropertyValue<bool>(nameof(this.IsReadOnly), ref this.isReadOnly, value); }
    }

    [PersistentAttribute("LastModified")]
    public DateTime? LastModified
    {
      get { return this.lastModified; }
      set { SetPropertyValue<DateTime?>(nameof(this.LastModified), ref this.lastModified, value); }
    }
    #endregion

    #region cobject
    [DSGVOExport("Dateiname")]
    [NonPersistent()]
    public string FileName
    {
      // Empty without a storage object, otherwise Caption plus Extension; for example, "Report"
      // with ".pdf" gives "Report.pdf".
      get { return this.StorageObject != null ? $"{Caption}{this.Extension}" : string.Empty; }
    }

    [Association]
    public Folder Parent
    {
      get { return this.parent; }
      set { SetPropertyValue<Folder>(nameof(this.Parent), ref this.parent, value); }
    }

    /// <summary>
    /// Gets or sets the storage object.
    /// </summary>
    /// <value>
    /// The storage object.
    /// </value>
    [Association]
    [PersistentAttribute("StorageIdentity")]
    public Storage StorageObject
    {
      get { return this.storageObject; }
      set { SetPropertyValue<Storage>(nameof(this.StorageObject), ref this.storageObject, value); }
    }

    /// <summary>
    /// Private back sides of the two named invoice-case associations; the names keep XPO from
    /// mixing up the two links to the same type.
    /// </summary>
    [Association("ICInvoiceCase-Image")]
    private XPCollection<_InvoiceCase> _ImageOfCollection
    {
      get { return GetCollection<_InvoiceCase>(nameof(this._ImageOfCollection)); }
    }

    [Association("ICInvoiceCase-MDReport")]
    private XPCollection<_InvoiceCase> _MDReportOfCollection
    {
      get { return GetCollection<_InvoiceCase>(nameof(this._MDReportOfCollection)); }
    }
    #endregion

    /// <summary>
    /// Erwirbt eine neue Dokumentinstanz
    /// </summary>
    public virtual void CreateFromFile(string fileName)
    {
      try
      {
        if (!File.Exists(fileName))
        {
          throw new FileNotFoundException($"Die Datei '{fileName}' existiert nicht.");
        }

        // A storage object that already holds bytes makes the call fail, so content is never
        // overwritten; an empty or missing storage is accepted.
        if (this.StorageObject != null && this.StorageObject.Data != null && this.StorageObject.Data.Length > 0)
        {
          throw new InvalidOperationException($"Dokument '{this.Caption}' wurde bereits eine Datei zugeordnet.");
        }

        if (this.storageObject == null)
        {
          this.StorageObject = new Storage(this.Session);
        }
        this.StorageObject.SaveToStorage(fileName);
        // For a file ending in .OLE (in any case) the previous Extension is kept; for any other
        // file the Extension is replaced.
        if (!string.Equals(Path.GetExtension(fileName), ".OLE", StringComparison.OrdinalIgnoreCase))
        {
          this.Extension = Path.GetExtension(fileName);
        }
        // The file's last access time is stored, not its write time.
        this.LastModified = File.GetLastAccessTime(fileName);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Verwendet eine Datei als Vorlage (im Ausgangszustand)
    /// </summary>
    public virtual void CreateFromTemplate(string fileName)
    {
      try
      {
        if (!File.Exists(fileName))
        {
          throw new FileNotFoundException($"Die Vorlagendatei '{fileName}' existiert nicht.");
        }

        if (this.StorageObject != null && this.StorageObject.Data != null && this.StorageObject.Data.Length > 0)
        {
          throw new InvalidOperationException($"Dokument '{this.Caption}' wurde bereits eine Datei zugeordnet.");
        }

        // Same as CreateFromFile, except that the extension is always taken from the template
        // file.
        if (this.storageObject == null)
        {
          this.StorageObject = new Storage(this.Session);
        }
        this.StorageObject.SaveToStorage(fileName);
        this.Extension = Path.GetExtension(fileName);
        this.LastModified = File.GetLastAccessTime(fileName);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// XPO calls this only for newly created objects, so a loaded document keeps its stored
    /// CreationDate and storage reference.
    /// </summary>
    public override void AfterConstruction()
    {
      try
      {
        if (!this.CreationDate.HasValue)
        {
          this.CreationDate = DateTime.Now;
        }

        if (this.storageObject == null)
        {
          this.StorageObject = new Storage(base.Session);
        }

        base.AfterConstruction();
      }
      catch (Exception)
      {
        throw;
      }
    }

    public _Document(Session session) : base(session) { }

    #region overrides
    protected override string GetImageSourceString()
    {
      return "Images.Default.folder.folder";
    }

    protected virtual bool LockDocument()
    {
      bool retVal = false;

      try
      {
        // A lock that is taken leaves the document editable; a failed lock makes it read-only.
        if (this.LockRecord(true))
        {
          this.IsReadOnly = false;
        }
        else
        {
          this.IsReadOnly = true;
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
      return retVal;
    }

    /// <summary>
    /// Opens the document.
    /// </summary>
    public virtual void Open()
    {
      try
      {
        // Throws when there is no storage object to take content from.
        if (this.StorageObject == null)
        {
          throw new InvalidOperationException($"Das angeforderte Dokument '{this.Caption}' existiert nicht.");
        }

        if (this.fileControl == null)
        {
          this.fileControl = new FileControl();
        }

        // Must run before SaveToFile because it sets IsReadOnly, which that call receives.
        this.LockDocument();
        // The work file is named after the UOID and the extension; for example, UOID 42 with
        // ".docx" gives "42.docx".
        string file = this.StorageObject.SaveToFile($"{this.UOID}{this.Extension}", this.IsReadOnly, this.LastModified);
        if (this.fileControl.CreateFromFile(file, true))
        {
          // Marks the object as modified when the file control reports success, so a later save
          // runs OnSaving and copies the work file back.
          this.IsModified = true;
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    #region overrides

    protected override void OnSaving()
    {
      try
      {
        // Only a document opened through Open has a file control; other saves skip the copy-back
        // and only unlock.
        if (this.fileControl != null)
        {
          this.fileControl.Save();
          this.Extension = this.fileControl.WorkFileExtension;
          this.StorageObject.SaveToStorage(fileControl.WorkFile);
          this.fileControl.Close();
          this.LastModified = this.fileControl.LastModified;
        }

        this.UnLockRecord();
        base.OnSaving();
        // Cleared after the base save, so the next save does not copy the work file again.
        if (this.fileControl != null)
        {
          this.fileControl = null;
        }
      }
      catch (IOException)
      {
        // fileControl is still set when the copy-back fails, so the new exception can name the
        // work file; any other IOException is rethrown unchanged.
        if (this.fileControl != null)
        {
          throw new IOException($"Das Dokument '{this.Caption}' kann nicht gespeichert werden. Die Datei '{Path.GetFileName(this.fileControl.WorkFile)}' ist noch geöffnet.");
        }
        throw;
      }
      catch (Exception)
      {
        throw;
      }
    }
    #endregion
    #endregion
  }
}
