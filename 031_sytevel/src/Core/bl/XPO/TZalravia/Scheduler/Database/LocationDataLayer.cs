using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Database
{
    /// <summary>
    /// ADS data layer bound to one location. It carries the location's identity, data directory and
    /// user key, plus a reference to the TZalravia data layer.
    /// </summary>
    public class LocationDataLayer : AdsDataLayer
    {
        /// <summary>
        /// Passing null collects classes from the assembly that contains SchedulerEntity.
        /// </summary>
        public LocationDataLayer(ITZalraviaDataLayer tpbclDataLayer, string identity, string userkey, string dataDirectory, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
            : base(GetDictionary(null), provider, objectsToDisposeOnDisconnect)
        {
            TZalraviaDataLayer = tpbclDataLayer;
            Identity = identity;
            DataDirectory = dataDirectory;
            UserKey = userkey;
        }

        public LocationDataLayer(ITZalraviaDataLayer tpbclDataLayer, string identity, string userkey, string dataDirectory, System.Reflection.Assembly[] persistentObjectsAssemblies, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
            : base(GetDictionary(persistentObjectsAssemblies), provider, objectsToDisposeOnDisconnect)
        {
            TZalraviaDataLayer = tpbclDataLayer;
            Identity = identity;
            DataDirectory = dataDirectory;
            UserKey = userkey;
        }

        #region Public properties

        /// <summary>
        /// referenced TZalravia datalayer
        /// </summary>
        public ITZalraviaDataLayer TZalraviaDataLayer { get; private set; }

        /// <summary>
        /// Identification of persistent data store
        /// </summary>
        public string Identity { get; private set; }

        /// <summary>
        /// key of the current user
        /// </summary>
        public string UserKey { get; private set; }

        /// <summary>
        /// path to XPO data store
        /// </summary>
        public string DataDirectory { get; private set; }

        /// <summary>
        /// path to log files
        /// </summary>
        public string LogDirectory
        {
            get
            {
                // Log files live in the LOG subfolder of DataDirectory.
                return Path.Combine(DataDirectory, "LOG");
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Creates unit of work from TZalravia data layer by using the existing connection within the Session.
        /// </summary>
        /// <returns></returns>
        public UnitOfWork GetTZalraviaUnitOfWork()
        {
            // The new unit of work works through the TZalravia data layer, not through this location
            // layer. Casting to IDataLayer fails at runtime if the referenced layer does not
            // implement it.
            return new XPUnitOfWork((IDataLayer)this.TZalraviaDataLayer);
        }

        /// <summary>
        /// Updates an existing semaphore entry. It throws if no entry exists, unlike SetSemaphore,
        /// which creates one. Only the first match is changed, and the change is committed
        /// immediately in its own unit of work.
        /// </summary>
        public void ChangeSemaphore(string semaphoreEntry, string objectCode)
        {
            try
            {
                using (UnitOfWork uow = new UnitOfWork(this))
                {
                    Semaphore semaphore = (from sema in new XPQuery<Semaphore>(uow)
                                      where sema.SemaphoreEntry == semaphoreEntry
                                      select sema).FirstOrDefault();

                    if (semaphore == null)
                        throw new InvalidOperationException(string.Format("Es wurde kein Semaphoreneintrag für '{0}' gefunden.", semaphoreEntry));

                    semaphore.ObjectCode = objectCode;
                    uow.CommitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates or updates a semaphore entry and commits immediately. Two callers racing on a
        /// missing entry can each insert one, after which only the first match is found.
        /// </summary>
        public void SetSemaphore(string semaphoreEntry, string objectCode)
        {
            try
            {
                using (UnitOfWork uow = new UnitOfWork(this))
                {
                    Semaphore semaphore = (from sema in new XPQuery<Semaphore>(uow)
                                      where sema.SemaphoreEntry == semaphoreEntry
                                      select sema).FirstOrDefault();

                    if (semaphore == null)
                    {
                        semaphore = new Semaphore(uow);
                        semaphore.SemaphoreEntry = semaphoreEntry;
                    }

                    semaphore.ObjectCode = objectCode;
                    uow.CommitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Public methods

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Logging.Write(string.Format("disposing LocationDataLayer {0} for connection to '{1}'", this.Identity, DataDictionary), LoggingSeverity.Debug);

            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Private methods

        /// <summary>
        /// Builds a new reflection dictionary for each layer. Passing null scans the
        /// SchedulerEntity assembly; otherwise only the given assemblies are scanned.
        /// </summary>
        private static XPDictionary GetDictionary(System.Reflection.Assembly[] persistentObjectsAssemblies)
        {
            XPDictionary dictionary = new ReflectionDictionary();

            try
            {
                if (persistentObjectsAssemblies == null)
                    dictionary.CollectClassInfos(typeof(SchedulerEntity).Assembly);
                else
                    dictionary.CollectClassInfos(persistentObjectsAssemblies);
            }
            catch (Exception)
            {
                throw;
            }

            return dictionary;
        }

        #endregion Private methods
    }
}
