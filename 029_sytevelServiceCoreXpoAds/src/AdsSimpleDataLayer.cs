/*
 * An XPO SimpleDataLayer for Advantage databases that exposes connection details through helper
 * methods and caches most of them on first read. String values are cached only once they are
 * non-empty, SecureString values and the connection once they are non-null, and the read-only flag
 * once it has been fetched. Server type, dictionary version, server name, server version and
 * connection handle are fetched on every read. Dispose releases the objects handed in at
 * construction, optionally flushes the connection pool, and disposes the cached secure strings.
 */
using System;
using System.Data;
using System.Security;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Extensions.Internal;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsSimpleDataLayer : SimpleDataLayer, IAdsDataLayer, IDisposable
    {
        private string dataDictionary;
        private string dataSourceDirectory;
        private SecureString userID;
        private SecureString password;
        private SecureString connectionString;
        private IDbConnection connection;
        private bool? isReadOnly;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// objectsToDisposeOnDisconnect is kept as given and may be null; Dispose releases its
        /// entries in array order.
        /// </summary>
        public AdsSimpleDataLayer(IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect) : base(provider)
        {
            ObjectsToDisposeOnDisconnect = objectsToDisposeOnDisconnect;
        }

        public AdsSimpleDataLayer(XPDictionary dictionary, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
            : base(dictionary, provider)
        {
            ObjectsToDisposeOnDisconnect = objectsToDisposeOnDisconnect;
        }

        public bool ClearOnDispose
        {
            get;
            set;
        }

        public IDisposable[] ObjectsToDisposeOnDisconnect { get; private set; }

        /// <summary>
        /// A null or empty result is not cached, so it is fetched again on the next read.
        /// </summary>
        public string DataDictionary
        {
            get
            {
                if (string.IsNullOrEmpty(dataDictionary))
                {
                    dataDictionary = this.GetDataDictionary();
                }

                return dataDictionary;
            }
        }

        public string DataSourceDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(dataSourceDirectory))
                {
                    dataSourceDirectory = this.GetDataSourceDirectory();
                }

                return dataSourceDirectory;
            }
        }

        public SecureString UserID
        {
            get
            {
                if (userID == null)
                {
                    userID = this.GetUserID();
                }

                return userID;
            }
        }

        public SecureString Password
        {
            get
            {
                if (password == null)
                {
                    password = this.GetPassword();
                }

                return password;
            }
        }

        public AdsServerType ServerType
        {
            get
            {
                return this.GetServerType();
            }
        }

        public SecureString ConnectionString
        {
            get
            {
                if (connectionString == null)
                {
                    connectionString = this.GetConnectionString();
                }

                return connectionString;
            }
        }

        /// <summary>
        /// Replaces the base connection with one obtained from GetConnection on first read; this
        /// class's Dispose does not dispose it.
        /// </summary>
        public override IDbConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    connection = this.GetConnection();
                }

                return connection;
            }
        }

        /// <summary>
        /// isReadOnly is nullable so that a fetched false is cached as well; only an unset value
        /// triggers GetIsReadyOnly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (!isReadOnly.HasValue)
                {
                    isReadOnly = this.GetIsReadyOnly();
                }

                return isReadOnly.Value;
            }
        }

        /// <summary>
        /// Not cached: each read calls GetDDVersionMajor, and CompareDDVersion reads it more than
        /// once per call.
        /// </summary>
        public int DDVersionMajor
        {
            get
            {
                return this.GetDDVersionMajor();
            }
        }

        public int DDVersionMinor
        {
            get
            {
                return this.GetDDVersionMinor();
            }
        }

        public string ServerName
        {
            get
            {
                return this.GetServerName();
            }
        }

        public string ServerVersion
        {
            get
            {
                return this.GetServerVersion();
            }
        }

        public IntPtr ConnectionHandle
        {
            get
            {
                return this.GetConnectionHandle();
            }
        }

        /// <summary>
        /// A static call on AdsConnection that is not tied to this instance.
        /// </summary>
        protected void ClearConnectionPool()
        {
            AdsConnection.FlushConnectionPool();
        }

        /// <summary>
        /// Managed objects are released only when disposing is true; the list is set to null
        /// afterwards, so a second Dispose skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                logger.Debug("disposing '{0}'", this.GetType());

                if (ObjectsToDisposeOnDisconnect != null)
                {
                    foreach (var obj in ObjectsToDisposeOnDisconnect)
                    {
                        logger.Debug("disposing {0}", obj);
                        obj.Dispose();

                        // With ClearOnDispose set, the pool is flushed after each disposed object,
                        // not once at the end.
                        if (ClearOnDispose == true)
                        {
                            logger.Debug("clear connection pool");
                            ClearConnectionPool();
                        }
                    }

                    ObjectsToDisposeOnDisconnect = null;
                }
            }

            // The cached SecureStrings are disposed whether or not disposing is true, before the
            // base class disposes its own resources.
            if (connectionString != null)
            {
                connectionString.Dispose();
            }

            if (userID != null)
            {
                userID.Dispose();
            }

            if (password != null)
            {
                password.Dispose();
            }

            base.Dispose(disposing);
        }

        #region IDBDataLayer Members

        /// <summary>
        /// Explicit implementation, so callers going through IDBDataLayer see the base class's data
        /// store.
        /// </summary>
        IDataStore IDBDataLayer.ConnectionProvider
        {
            get { return base.ConnectionProvider; }
        }

        #endregion IDBDataLayer Members
    }
}
