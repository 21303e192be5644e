/*
 * Exposes connection details of an ADS database on top of the shared DBDataLayer: dictionary name,
 * source directory, credentials, server type and version, read-only state and the native handle.
 * Most values are fetched on first read through the GetX helpers and kept in fields; the rest are
 * read again on every access. Disposing releases the cached credential strings before the base
 * layer is disposed.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Service.Core.Xpo.Ads.Extensions.Internal;
using System;
using System.Data;
using System.Security;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsDataLayer : DBDataLayer, IDBDataLayer, IAdsDataLayer
    {
        /// <summary>
        /// Name of the table XPO uses to store persistent type records.
        /// </summary>
        public const string OBJECTTYPE_TABLE = "XPObjectType";

        /// <summary>
        /// Lazily filled caches; null, or empty for the strings, means not yet read.
        /// </summary>
        private string dataDictionary;
        private string dataSourceDirectory;
        private SecureString userID;
        private SecureString password;
        private SecureString connectionString;
        private IDbConnection connection;
        private bool? isReadOnly;
       
        public AdsDataLayer(XPDictionary dictionary, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect) : base(dictionary, provider, objectsToDisposeOnDisconnect)
        {
        }

        #region Properties

        /// <summary>
        /// Caches only a non-empty result, so an empty dictionary name is queried again on the next
        /// read.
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

        public override string DataSourceDirectory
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

        /// <summary>
        /// Not cached: each read asks again, as the version, server name and handle properties
        /// below also do.
        /// </summary>
        public Enumerations.AdsServerType ServerType
        {
            get
            {
                return this.GetServerType();
            }
        }

        public override SecureString ConnectionString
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
        /// The nullable field lets false be cached too; only the first read calls GetIsReadyOnly.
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

        /// <summary>
        /// Returns the native connection handle on each read, for use with direct Advantage client
        /// calls.
        /// </summary>
        public IntPtr ConnectionHandle
        {
            get
            {
                return this.GetConnectionHandle();
            }
        }
        #endregion
        #region Methods for IDBDataLayer

        /// <summary>
        /// Flushes the ADS provider's connection pool through a static call, so it acts on the
        /// provider's pool rather than on this layer alone.
        /// </summary>
        protected override void ClearConnectionPool()
        {
            Advantage.Data.Provider.AdsConnection.FlushConnectionPool();
        }

        /// <summary>
        /// Disposes only the cached SecureStrings; a value that was never read stays null and is
        /// skipped. The base class then handles the rest.
        /// </summary>
        protected override void  Dispose(bool disposing)
        {
            if(connectionString != null) { connectionString.Dispose(); }
            if(userID != null) { userID.Dispose(); }
            if(password != null) { password.Dispose(); }
            base.Dispose(disposing);
        }
        #endregion
    }
}
