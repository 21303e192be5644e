/*
 * XPO persistent object for the _STORAGE table that holds a binary payload in Data and moves it
 * between the database and the file system. SaveToFile writes Data either to a uniquely named temp
 * file or into the WORK subfolder of the configured data directory. SaveToStorage reads a file
 * from an absolute path or from that WORK folder back into Data. After every save the object
 * reloads itself. The two private associations make this the storage side of the _Document and
 * DocumentPDFEntry relations.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Core.bl.XPO.TZalravia.PF;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace sytevel.Core.bl.XPO.TZalravia.DB {
    [Persistent("_STORAGE")]
    public class Storage : DBEntity {
        public Storage(Session session) : base(session) { }


        private int storageID;
        [Persistent("StorageID")]
        public int StorageID {
            get {
                return storageID;
            }
            set {
                SetPropertyValue("StorageID", ref storageID, value);
            }
        }

        private byte[] data;
        [Persistent("Data")]
        public byte[] Data {
            get {
                return data;
            }
            set {
                SetPropertyValue("Data", ref data, value);
            }
        }

        private String workflowclass;
        [Persistent("WorkFlowClass"), Size(32)]
        public string WorkFlowClass {
            get {
                return workflowclass;
            }
            set {
                SetPropertyValue("WorkFlowClass", ref workflowclass, value);
            }
        }

        private int rootID;
        [Persistent("RootID"), Size(32)]
        public int RootID {
            get {
                return rootID;
            }
            set {
                SetPropertyValue("RootID", ref rootID, value);
            }
        }

        /// <summary>
        /// The string passed to GetCollection must equal the property name so XPO can resolve the
        /// association by name.
        /// </summary>
        [Association]
        private XPCollection<_Document> _OFDocumentStorageObjectCollection => GetCollection<_Document>("_OFDocumentStorageObjectCollection");

        [Association]
        private XPCollection<DocumentPDFEntry> _PFDocumentPDFEntryStorageObjectCollection => GetCollection<DocumentPDFEntry>("_PFDocumentPDFEntryStorageObjectCollection");

        /// <summary>
        /// Returns the path chosen for the data even when nothing is written. An existing work file
        /// is kept if it was written after lastModified, and always kept when lastModified is null,
        /// because comparing with a null DateTime? yields false.
        /// </summary>
        public string SaveToFile(string fileName, bool isReadOnly, DateTime? lastModified) {
            var fullName = string.Empty;
            try {
                // The WORK folder is checked before the read-only branch too, so even a temp
                // export fails with DirectoryNotFoundException when WORK is missing.
                var workDirectory = Path.Combine(Session.GetDataLayer<TZalraviaDataLayer>().ConfigurationSettings.GetDataDirectory(), "WORK");

                if (!Directory.Exists(workDirectory)) {
                    throw new DirectoryNotFoundException(string.Format("Das Arbeitsverzeichnis '{0}' existiert nicht.", workDirectory));
                }

                if (isReadOnly) {
                    // The "N" format gives 32 hex digits without dashes, so repeated read-only
                    // exports never overwrite each other, and keeping the original extension
                    // leaves the file type recognisable.
                    fullName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));
                    File.WriteAllBytes(fullName, this.data);
                }
                else {
                    fullName = Path.Combine(workDirectory, fileName);
                    if (File.Exists(fullName)) {
                        if (File.Exists(fullName) && (File.GetLastWriteTime(fullName) <= lastModified)) {
                            // fullName already starts with workDirectory, so when workDirectory is
                            // rooted, Path.Combine returns fullName unchanged.
                            File.WriteAllBytes(Path.Combine(workDirectory, fullName), this.data);
                        }
                    }
                    else {
                        File.WriteAllBytes(Path.Combine(workDirectory, fullName), this.data);
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }

            return fullName;
        }

        /// <summary>
        /// A relative name is resolved against WORK, and only then is that folder required to
        /// exist; an absolute path is used as given. This only sets Data and does not save the
        /// object itself.
        /// </summary>
        public void SaveToStorage(string fileName) {
            try {
                if (!Path.IsPathRooted(fileName)) {
                    var workDirectory = Path.Combine(Session.GetDataLayer<TZalraviaDataLayer>().ConfigurationSettings.GetDataDirectory(), "WORK");

                    if (!Directory.Exists(workDirectory)) {
                        throw new DirectoryNotFoundException(string.Format("Das Arbeitsverzeichnis '{0}' existiert nicht.", workDirectory));
                    }

                    fileName = Path.Combine(workDirectory, fileName);
                }

                Logging.Write(string.Format("Save file '{0}' to storage '{1}'.", fileName, this.StorageID), LoggingSeverity.Information);

                if (File.Exists(fileName)) {
                    this.Data = File.ReadAllBytes(fileName);
                }
                else {
                    // A missing file is only logged, with no exception, and Data keeps its
                    // previous value.
                    Logging.Write(string.Format("the file '{0}' does not exist.", fileName, this.StorageID), LoggingSeverity.Information);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Refreshes the object from the database right after it is stored, before the base handler
        /// runs, so its properties match the saved row.
        /// </summary>
        protected override void OnSaved() {
            this.Reload();
            base.OnSaved();
        }
    }

}
