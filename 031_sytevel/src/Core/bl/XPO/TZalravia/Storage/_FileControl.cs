/*
 * Abstract base for IFileControl that holds the work-file state shared with FileControl through
 * protected fields. Its virtual methods do nothing and report success until a subclass overrides
 * them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.Storage
{
    public abstract class _FileControl : IFileControl
    {
        protected string workFile;
        protected DateTime lastModified;
        protected bool showDocument;
        protected bool tempWorkFile;
        protected bool isOpen;

        #region Properties

        public string Caption { get; set; }
        public bool IsReadOnly { get; set; }
        public string WorkFile => workFile;
        /// <summary>
        /// Lower-cased, e.g. "Letter.ODT" gives ".odt".
        /// </summary>
        public string WorkFileExtension => Path.GetExtension(workFile).ToLower();

        /// <summary>
        /// Rereads and caches the write time while the file exists. Once the file is gone, it
        /// returns the last cached value, such as the one Close stored before deleting.
        /// </summary>
        public DateTime LastModified 
        { 
            get
            {
                if (File.Exists(workFile))
                {
                    this.lastModified = File.GetLastWriteTime(workFile);
                }

                return lastModified;
            }
        }

        #endregion

        public virtual bool Close()
        {
            return true;
        }

        public virtual bool Save()
        {
            return true;
        }

        public virtual void Open()
        {
        }

        public virtual bool CreateFromFile(string fileName, bool showDocument = true)
        {
            return true;
        }

        public virtual bool CreateFromTemplate(string fileName, bool showDocument = true)
        {
            return true;
        }
    }
}
