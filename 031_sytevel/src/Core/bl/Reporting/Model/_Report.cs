/*
 * Base for report types that wrap an existing report file. The file-name constructor checks that
 * the file exists and stores its FileInfo, from which the identity, the directory and the
 * companion XML path are derived.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace sytevel.Core.bl.Reporting.Model
{
    public abstract class _Report : IDisposable
    {
        protected FileInfo fileInfo;

        #region Properties

        [XmlIgnore]
        public string Identity => fileInfo.Name;

        [XmlIgnore]
        public FileInfo FileInfo { get => fileInfo; set => fileInfo = value; }

        [XmlIgnore]
        public DirectoryInfo DirectoryInfo => fileInfo.Directory;

        /// <summary>
        /// Same directory and base name with ".xml", e.g. C:\r\list.rpt gives C:\r\list.xml; like
        /// Identity, it needs FileInfo set first.
        /// </summary>
        [XmlIgnore]
        public string XmlFileName => Path.Combine(DirectoryInfo.FullName, Path.GetFileNameWithoutExtension(Identity) + ".xml");

        #endregion

        public _Report()
        {
        }

        public _Report(string fileName) : this()
        {
            try
            {
                var fileInfo = new FileInfo(fileName);

                if (!fileInfo.Exists)
                {
                    throw new System.IO.FileNotFoundException(string.Format("Die Datei '{0}' existiert nicht.", fileName), fileName);
                }

                FileInfo = fileInfo;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing here; derived reports may override it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
