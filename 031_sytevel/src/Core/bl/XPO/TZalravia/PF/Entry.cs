/*
 * Persistent XPO classes for patient file folders, their entries, stored documents and
 * classification modules. A Folder belongs one-to-one to a DI.Patient and holds Entry members. An
 * Entry keeps RTF text and also exposes it as plain text. A DocumentPDFEntry keeps a file in a
 * DB.Storage record: Open writes that record to a working file, and OnSaving reads the working
 * file back. The classes use ParentTable inheritance, so each shares its base class's table and is
 * told apart by the ClassID in DBObjectType.
 */
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.SYREVAN.Daten.Kartei;
using sytevel.Common.SYREVAN.TZalravia.Enumerations;
using sytevel.Common.SYREVAN.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using DevExpress.Xpo;
using DevExpress.XtraRichEdit;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.PF
{
    /// <summary>
    /// Text entry of a Folder. The text is stored as RTF in Content and can also be read and
    /// written as plain text through PlainText and the IDokumentation members.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "2231")]
    [DSGVOExport("Karteiblatt")]
    public class Entry : _Abstract, IDokumentation
    {
        private System.Nullable<int> zoom = null;
        private string content = null;
        private System.Nullable<bool> isPrintToPatientFile = null;
        private Folder parent = null;

        /// <summary>
        /// Explicit IDokumentation members map Bezeichnung to Caption and Text to PlainText, so a
        /// write to Text through the interface replaces the whole RTF content.
        /// </summary>
        string IDokumentation.Bezeichnung
        {
            get => this.Caption;
            set
            {
                this.Caption = value;
            }
        }

        string IDokumentation.Text
        {
            get => this.PlainText;
            set
            {
                this.PlainText = value;
            }
        }

        #region Interface

        public Entry(Session session) : base(session)
        {
        }

        #endregion

        #region Public Properties

        [Persistent("Zoom")]
        public System.Nullable<int> Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                SetPropertyValue(nameof(Zoom), ref zoom, value);
            }
        }
                
        /// <summary>
        /// Memo column that holds the entry's RTF text.
        /// </summary>
        [Persistent("Content")]
        [DbType("memo")]
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                SetPropertyValue(nameof(Content), ref content, value);
            }
        }

        [DSGVOExport("Inhalt")]
        [NonPersistent()]
        public string PlainText
        {
            // Converts the RTF to plain text with a new RichEditDocumentServer on each read. A
            // null or empty Content returns an empty string without creating the server.
            get
            {
                string text = string.Empty;

                if (!string.IsNullOrEmpty(this.Content))
                {
                    using (var richEditDocumentServer = new RichEditDocumentServer())
                    {
                        richEditDocumentServer.RtfText = this.Content;
                        text = richEditDocumentServer.Text;
                    }
                }
                return text;
            }
            // Rebuilds Content as fresh RTF from the given text, so any formatting held in the
            // previous Content is lost.
            set
            {
                using (var richEditDocumentServer = new RichEditDocumentServer())
                {
                    richEditDocumentServer.Text = value;
                    Content = richEditDocumentServer.RtfText;
                }
            }
        }

        [Persistent("PrintToPatientFile")]
        public System.Nullable<bool> IsPrintToPatientFile
        {
            get
            {
                return isPrintToPatientFile;
            }
            set
            {
                SetPropertyValue(nameof(IsPrintToPatientFile), ref isPrintToPatientFile, value);
            }
        }

        [Association]
        public Folder Parent
        {
            get
            {
                return parent;
            }
            set
            {
                SetPropertyValue(nameof(Parent), ref parent, value);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Lets StringExtensions.AddTextToRTF merge the text into the current RTF according to
        /// appendMode, then stores the result back in Content.
        /// </summary>
        public void AddText(string text, AppendMode appendMode)
        {
            Content = StringExtensions.AddTextToRTF(this.Content, text, appendMode);
        }

        #endregion
    }

    /// <summary>
    /// Abstract, so only subclasses can be instantiated. It fixes ClassID 7112 for them.
    /// </summary>
    [DBObjectType(ClassID = "7112")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public abstract class ClassificationHMK : _Classification
    {
        public ClassificationHMK(Session session) : base(session)
        {
        }
    }

    [DBObjectType(ClassID = "7113")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ClassificationICD : _Classification
    {
        public ClassificationICD(Session session) : base(session) { }


        #region Collection Access

        /// <summary>
        /// Private association end toward IC._InsuranceInvoiceCase. It lets XPO map that
        /// relationship and is not reachable from outside the class.
        /// </summary>
        [Association]
        private XPCollection<IC._InsuranceInvoiceCase> _ICDCodeOfCollection => GetCollection<IC._InsuranceInvoiceCase>(nameof(_ICDCodeOfCollection));

        #endregion
    }

    /// <summary>
    /// Classification with a DisplayOrder of at most 4 characters. Its Default places it in the
    /// file-sheet context.
    /// </summary>
    [DBObjectType(ClassID = "7111")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ClassificationKTL : _Classification
    {
        private string displayOrder = null;

        public ClassificationKTL(Session session) : base(session) { }

        [Persistent("DisplayOrder")]
        [Size(4)]
        public string DisplayOrder
        {
            get
            {
                return displayOrder;
            }
            set
            {
                SetPropertyValue(nameof(DisplayOrder), ref displayOrder, value);
            }
        }

        /// <summary>
        /// Applies the base defaults first, then overrides RootPath, Context and Category with
        /// file-sheet values, so these three always win over anything base.Default sets.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                this.RootPath = "~:CONTEXTOBJECT:PARENT:PARENT:";
                this.Context = Enumerations.Context.FileSheet;
                this.Category = Enumerations.Category.KTL_Text;
            }
            catch (Exception)
            {

                throw;
            }

        }

    }

    [DBObjectType(ClassID = "7114")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ClassificationKTL2007 : ClassificationKTL
    {
        public ClassificationKTL2007(Session session) : base(session) { }
    }

    [DBObjectType(ClassID = "7115")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class ClassificationKTL2015 : ClassificationKTL
    {
        public ClassificationKTL2015(Session session) : base(session) { }
    }

    /// <summary>
    /// Query context whose Query is built over ClassificationKTL2015 only. Other ClassificationKTL
    /// kinds are not covered by it.
    /// </summary>
    [NonPersistent()]
    public class ClassificationKTLContext : DB.DBEntityContext<ClassificationKTL2015>
    {
        public ClassificationKTLContext(Session session) : base(session)
        {
            base.Query = new XPQuery<ClassificationKTL2015>(base.Session);
        }
    }

    /// <summary>
    /// Entry that keeps a file in a DB.Storage record. Open writes the file out for editing, and
    /// OnSaving copies the edited working file back into storage.
    /// </summary>
    [DBObjectType(ClassID = "2232")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DocumentPDFEntry : _Abstract
    {
        [DBSet("SHORTCUTSET", 0)]
        protected string shortCutSetDummy = string.Empty;
        [DBSet("CASESET", 1)]
        protected string caseSetDummy = string.Empty;


        #region Protected Fields

        /// <summary>
        /// Set by Open and cleared after a successful save. While it is set, OnSaving copies the
        /// working file into StorageObject.
        /// </summary>
        protected Storage.IFileControl fileControl = null;

        #endregion

        #region Private Fields

        private string extension = null;
        private System.Nullable<int> storage = null;
        private System.Nullable<DateTime> creationDate = null;
        /// <summary>
        /// Not persisted. LockDocument sets it, and Open passes it to SaveToFile.
        /// </summary>
        private bool isReadOnly = false;
        private System.Nullable<DateTime> lastModified = null;
        private System.Nullable<int> zoom = null;
        private Folder parent = null;
        private DB.Storage storageObject = null;

        #endregion
        #region Interface

        public DocumentPDFEntry(Session session) : base(session)
        {
        }

        #endregion

        #region Public Properties

        [Persistent("Extension")]
        [Size(4)]
        public string Extension
        {
            get
            {
                return extension;
            }
            set
            {
                SetPropertyValue(nameof(Extension), ref extension, value);
            }
        }

        [Persistent("Storage")]
        public System.Nullable<int> Storage
        {
            get
            {
                return storage;
            }
            set
            {
                SetPropertyValue(nameof(Storage), ref storage, value);
            }
        }

        [Persistent("CreationDate")]
        [DbType("date")]
        public System.Nullable<DateTime> CreationDate
        {
            get
            {
                return creationDate;
            }
            protected set
            {
                SetPropertyValue(nameof(CreationDate), ref creationDate, value);
            }
        }

        [NonPersistent()]
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                SetPropertyValue(nameof(IsReadOnly), ref isReadOnly, value);
            }
        }

        [Persistent("LastModified")]
        public System.Nullable<DateTime> LastModified
        {
            get
            {
                return lastModified;
            }
            set
            {
                SetPropertyValue(nameof(LastModified), ref lastModified, value);
            }
        }

        [Persistent("Zoom")]
        public System.Nullable<int> Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                SetPropertyValue(nameof(Zoom), ref zoom, value);
            }
        }

        [Association()]
        public Folder Parent
        {
            get
            {
                return parent;
            }
            set
            {
                SetPropertyValue(nameof(Parent), ref parent, value);
            }
        }

        [Persistent("StorageIdentity")]
        [Association()]
        public DB.Storage StorageObject
        {
            get
            {
                return this.storageObject;
            }
            set
            {
                SetPropertyValue(nameof(StorageObject), ref this.storageObject, value);
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Sets CreationDate and an empty StorageObject before base.AfterConstruction, so a new
        /// entry always has a storage record to write to. A CreationDate that already has a value
        /// is kept.
        /// </summary>
        public override void AfterConstruction()
        {
            try
            {
                if (!(this.CreationDate.HasValue)) this.CreationDate = DateTime.Now;
                if (this.storageObject == null) this.StorageObject = new DB.Storage(this.Session);

                base.AfterConstruction();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies a file into a storage record that has no data yet. A missing file, or a storage
        /// record whose Data is not empty, throws before anything changes. Extension is taken from
        /// the file name only when none is set, and LastModified comes from the file's last access
        /// time.
        /// </summary>
        public virtual void CreateFromFile(string fileName)
        {
            try
            {
                if (!System.IO.File.Exists(fileName)) throw new System.IO.FileNotFoundException($"Die Datei '{fileName}' existiert nicht.");
                if ((this.StorageObject != null) && (this.StorageObject.Data.Length > 0)) throw new InvalidOperationException($"Dokument '{this.Caption}' wurde bereits eine Datei zugeordnet.");
                if (this.storageObject == null) this.StorageObject = new DB.Storage(this.Session);
                this.StorageObject.SaveToStorage(fileName);

                if (string.IsNullOrEmpty(this.Extension)) this.Extension = System.IO.Path.GetExtension(fileName);
                this.LastModified = System.IO.File.GetLastAccessTime(fileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Behaves like CreateFromFile, except that Extension is always replaced by the template's
        /// extension.
        /// </summary>
        public virtual void CreateFromTemplate(string fileName)
        {
            try
            {
                if (!System.IO.File.Exists(fileName)) throw new System.IO.FileNotFoundException($"Die Vorlagendatei '{fileName}' existiert nicht.");
                if ((this.StorageObject != null) && (this.StorageObject.Data.Length > 0)) throw new InvalidOperationException($"Dokument '{this.Caption}' wurde bereits eine Datei zugeordnet.");
                if (this.storageObject == null) this.StorageObject = new DB.Storage(this.Session);

                this.StorageObject.SaveToStorage(fileName);
                this.Extension = System.IO.Path.GetExtension(fileName);
                this.LastModified = System.IO.File.GetLastAccessTime(fileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the stored data to a file named UOID plus Extension and hands it to the file
        /// control. LockDocument runs first so that IsReadOnly reflects the lock before SaveToFile
        /// uses it. When the control's CreateFromFile returns true, the object is marked modified
        /// so that the next save copies the working file back.
        /// </summary>
        public virtual void Open()
        {
            try
            {
                if (this.StorageObject == null) throw new InvalidOperationException($"Das angeforderte Dokument '{this.Caption}' existiert nicht.");
                if (fileControl == null) fileControl = new TZalravia.Storage.FileControl();

                LockDocument();

                var filename = this.StorageObject.SaveToFile((this.UOID + this.Extension), this.IsReadOnly, this.LastModified);
                if (fileControl.CreateFromFile(filename, true)) this.IsModified = true;
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Sets IsReadOnly from LockRecord(true): a granted lock leaves the document editable, and
        /// a refused lock makes it read-only.
        /// </summary>
        protected virtual bool LockDocument()
        {
            bool result = false;
            try
            {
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
            return result;
        }

        /// <summary>
        /// When a file control is set, saves and closes the working file and copies its extension,
        /// content and LastModified into this object. This happens before the record is unlocked
        /// and base.OnSaving persists it. The control is then dropped, so a save without a new Open
        /// skips the file step.
        /// </summary>
        protected override void OnSaving()
        {
            try
            {
                if (this.fileControl != null)
                {
                    this.fileControl.Save();
                    this.Extension = this.fileControl.WorkFileExtension;
                    this.StorageObject.SaveToStorage(this.fileControl.WorkFile);
                    this.fileControl.Close();
                    this.LastModified = this.fileControl.LastModified;
                }

                this.UnLockRecord();

                base.OnSaving();

                if (this.fileControl != null) this.fileControl = null;
            }
            catch (System.IO.IOException)
            {
                if (this.fileControl != null)
                {
                    throw new System.IO.IOException($"Das Dokument '{this.Caption}' kann nicht gespeichert werden. Die Datei '{System.IO.Path.GetFileName(this.fileControl.WorkFile)}' ist noch geöffnet.");
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion
    }

    [DBObjectType(ClassID = "22311")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class FileEntry : Entry
    {
        public FileEntry(Session session) : base(session)
        {
        }
    }

    /// <summary>
    /// Patient file container. Members holds its Entry objects, and Parent links it one-to-one to a
    /// DI.Patient.
    /// </summary>
    [DBObjectType(ClassID = "2111")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DSGVOExport("Dokumentation")]
    public class Folder : _Abstract
    {

        #region ctor
        public Folder(Session session) : base(session)
        {

        }

        #endregion

        #region Collection Properties

        [Association]
        [DBSet("MEMBERSET", 0)]
        [DSGVOExport("Karteiblätter")]
        public XPCollection<Entry> Members => GetCollection<Entry>(nameof(Members));

        #endregion

        #region Reference Properties

        private DI.Patient parent = null;

        [DBOneToOneAssociation()]
        public DI.Patient Parent
        {
            get => parent;
            // Keeps both sides of the one-to-one link in step. The previous patient's FileFolder
            // is cleared only if it still points to this folder, and the new patient's FileFolder
            // is set to this folder. While loading, only the field is set, so loading does not
            // rewrite the patient side.
            set
            {
                if (parent == value)
                    return;
                DI.Patient prevParent = parent;
                parent = value;
                if (IsLoading)
                    return;
                if (prevParent != null && ((object)prevParent.FileFolder) == (object)this)
                    prevParent.FileFolder = null;
                if (parent != null)
                    parent.FileFolder = this;
                OnChanged(nameof(Parent));
            }
        }
        #endregion
    }

    [DBObjectType(ClassID = "22313")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class HistorytEntry : Entry
    {
        public HistorytEntry(Session session) : base(session)
        {
        }
    }

    /// <summary>
    /// Concrete class over the abstract _Module. Both carry ClassID 71.
    /// </summary>
    [DBObjectType(ClassID = "71")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class Module : _Module
    {
        public Module(Session session) : base(session) { }
    }

    [DBObjectType(ClassID = "22312")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class NoteEntry : Entry
    {
        public NoteEntry(Session session) : base(session)
        {
        }
    }
}
