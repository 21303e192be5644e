/*
 * Wraps an XPO in-memory store in a thread-safe data layer and mirrors it to an XML file. Units of
 * work from GetUnitOfWork write the whole store to the file after each committed transaction.
 * ReLoad reads the file back when its write time is newer than the last save or load. LastChanged
 * links the two: it stays at DateTime.MinValue until the first save or load, since the constructor
 * loads nothing. Extra objects passed in are disposed together with the layer.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.Xpo;
using System;
using System.IO;

namespace sytevel.Service.Core.Xpo
{
    public abstract class XmlDataLayer : ThreadSafeDataLayer, IDisposable
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The same store given to the base constructor, kept here for reading and writing the XML
        /// file.
        /// </summary>
        private InMemoryDataStore xmlProvider;

        /// <summary>
        /// C'tor - nur zum erben.
        /// </summary>
        public XmlDataLayer(XPDictionary dictionary, InMemoryDataStore provider, FileInfo xmlFileInfo, IDisposable[] objectsToDisposeOnDisconnect)
            : base(dictionary, provider)
        {
            ObjectsToDisposeOnDisconnect = objectsToDisposeOnDisconnect;
            xmlProvider = provider;
            XmlFileInfo = xmlFileInfo;
        }

        public IDisposable[] ObjectsToDisposeOnDisconnect { get; private set; }

        public DateTime LastChanged { get; private set; }

        public FileInfo XmlFileInfo { get; private set; }

        private void Save()
        {
            if (xmlProvider != null)
            {
                logger.Trace("XmlDataLayer - Save: '{0}'", XmlFileInfo.FullName);
                xmlProvider.WriteXml(XmlFileInfo.FullName);
            }

            // FileInfo caches what it found when created; the file may exist only since the write above.
            XmlFileInfo.Refresh();
            if (XmlFileInfo.Exists)
            {
                // Recording the write time of its own save means the next ReLoad sees no newer
                // file and does not re-read what was just written.
                LastChanged = File.GetLastWriteTime(XmlFileInfo.FullName);
            }

            logger.Trace("XmlDataLayer - LastChanged: '{0}'", LastChanged);
        }

        private void Load()
        {
            XmlFileInfo.Refresh();
            // With a missing file nothing is read, and LastChanged keeps its previous value.
            if (xmlProvider != null && XmlFileInfo.Exists)
            {
                logger.Trace("XmlDataLayer - Load: '{0}'", XmlFileInfo.FullName);
                xmlProvider.ReadXml(XmlFileInfo.FullName);
            }

            if (XmlFileInfo.Exists)
            {
                LastChanged = File.GetLastWriteTime(XmlFileInfo.FullName);
            }

            logger.Trace("XmlDataLayer - LastChanged: '{0}'", LastChanged);
        }

        /// <summary>
        /// Die Datenbank wurde neu geladen weil die XML-Datei auf der Platte neuer war.
        /// </summary>
        public bool ReLoad()
        {
            if (IsReloadNeccessary())
            {
                Load();
                logger.Trace("XmlDataLayer - Reloaded");
                return true;
            }
            return false;
        }

        private bool IsReloadNeccessary()
        {
            // Only a strictly later time counts, so a file whose write time equals LastChanged is
            // not reloaded. For a missing file, File.GetLastWriteTime returns a fixed early time
            // that is still later than DateTime.MinValue, so this reports true before any load.
            if (File.GetLastWriteTime(XmlFileInfo.FullName) > LastChanged)
            {
                return true;
            }
            return false;
        }

        void UnitOfWork_AfterCommitTransaction(object sender, SessionManipulationEventArgs e)
        {
            Save();
        }

        public UnitOfWork GetUnitOfWork()
        {
            // Only units created here get the save handler. Commits made through other units of
            // work on this layer do not reach the file.
            UnitOfWork uoW = new XPUnitOfWork(this, "GetUnitOfWork");
            uoW.AfterCommitTransaction += new SessionManipulationEventHandler(UnitOfWork_AfterCommitTransaction);
            return uoW;
        }

        protected override void Dispose(bool disposing)
        {
            // The array is cleared after its items are disposed, so a second Dispose(true) skips
            // them.
            if (disposing && ObjectsToDisposeOnDisconnect != null)
            {
                foreach (IDisposable dis in ObjectsToDisposeOnDisconnect)
                {
                    dis.Dispose();
                }
                ObjectsToDisposeOnDisconnect = null;
            }
            base.Dispose(disposing);
        }
    }
}
