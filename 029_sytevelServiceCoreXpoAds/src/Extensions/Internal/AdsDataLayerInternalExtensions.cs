/*
 * Reads connection details for an IAdsDataLayer from two sources. Settings such as data source,
 * user, password, server type and read-only flag come from parsing the connection string with
 * AdsConnectionStringBuilder. Runtime facts such as dictionary version, server name, server
 * version and handle come from the live connection, when it is an AdsConnection. Both sources
 * start from the provider returned by GetAdsConnectionProvider. Each call parses the string or
 * fetches the connection again, so nothing is cached between calls.
 */
using System;
using System.Data;
using System.IO;
using System.Security;

using Advantage.Data.Provider;

using DevExpress.Xpo;

using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads.Enumerations;

namespace sytevel.Service.Core.Xpo.Ads.Extensions.Internal
{
    internal static class AdsDataLayerInternalExtensions
    {
        #region XpoDbDataLayer static Interface

        /// <summary>
        /// Returns the builder's DataSource as is, which is the data dictionary path the layer
        /// connects to.
        /// </summary>
        internal static String GetDataDictionary( this IAdsDataLayer datalayer )
        {
            String dataDictionary = String.Empty;

            AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder
                                                                 {
                                                                     ConnectionString = datalayer.GetConnectionString().ToUnsecureString()
                                                                 };
            dataDictionary = connectionStringBuilder.DataSource;

            return dataDictionary;
        }

        /// <summary>
        /// Strips the file name from the data source, so "C:\data\app.add" yields "C:\data".
        /// </summary>
        internal static String GetDataSourceDirectory( this IAdsDataLayer datalayer )
        {
            return Path.GetDirectoryName( GetDataDictionary( datalayer ) );
        }

        /// <summary>
        /// The user name is wrapped as a SecureString only after the whole connection string has
        /// been turned back into plain text to parse it.
        /// </summary>
        internal static SecureString GetUserID( this IAdsDataLayer datalayer )
        {
            AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder
                                                                 {
                                                                     ConnectionString = datalayer.GetConnectionString().ToUnsecureString()
                                                                 };
            return connectionStringBuilder.UserID
                                          .ToSecureString();
        }

        internal static SecureString GetPassword( this IAdsDataLayer datalayer )
        {
            AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder
                                                                 {
                                                                     ConnectionString = datalayer.GetConnectionString().ToUnsecureString()
                                                                 };
            return connectionStringBuilder.Password
                                          .ToSecureString();
        }

        internal static AdsServerType GetServerType( this IAdsDataLayer datalayer )
        {
            // This starting value is replaced by TryParse's out parameter whether or not parsing
            // succeeds.
            AdsServerType serverType       = AdsServerType.LOCAL_REMOTE;
            AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder
                                                                 {
                                                                     ConnectionString = datalayer.GetConnectionString().ToUnsecureString()
                                                                 };

            // Upper-casing lets "remote" match REMOTE. Enum.TryParse also takes comma-separated
            // names and numeric strings, so "LOCAL, REMOTE" gives 1|2 = LOCAL_REMOTE.
            if( !Enum.TryParse( connectionStringBuilder.ServerType.ToUpper(), out serverType ) )
            {
                // A failed TryParse leaves the out value at 0, which is not a member because the
                // enum starts at 1. The fallback therefore has to be set again here.
                serverType = AdsServerType.LOCAL_REMOTE;
            }

            return serverType;
        }

        /// <summary>
        /// The null-conditional returns null when there is no provider. The string-parsing methods
        /// in this class pass that result straight on.
        /// </summary>
        internal static SecureString GetConnectionString( this IAdsDataLayer datalayer )
        {
            AdsConnectionProvider connectionProvider = datalayer.GetAdsConnectionProvider();
            return connectionProvider?.ConnectionString.ToSecureString();
        }

        internal static IDbConnection GetConnection( this IAdsDataLayer datalayer )
        {
            AdsConnectionProvider connectionProvider = datalayer.GetAdsConnectionProvider();
            // Returns the provider's connection object as it is and does not open it. The methods
            // below test whether it is an AdsConnection.
            return connectionProvider?.Connection;
        }

        internal static Boolean GetIsReadyOnly( this IAdsDataLayer datalayer )
        {
            AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder
                                                                 {
                                                                     ConnectionString = datalayer.GetConnectionString().ToUnsecureString()
                                                                 };
            // Reflects the ReadOnly setting written in the connection string, not the state of the
            // live connection.
            return connectionStringBuilder.ReadOnly;
        }

        internal static Int32 GetDDVersionMajor( this IAdsDataLayer datalayer )
        {
            // 0 is the result whenever the connection is missing or is not an AdsConnection.
            Int32 ddVersionMajor = 0;

            if( datalayer.GetConnection()
                         .IsInstanceOf( typeof( AdsConnection ) ) )
            {
                // Fetches the connection a second time, and the pattern match binds it only when
                // it is a non-null AdsConnection.
                if( datalayer.GetConnection() as AdsConnection is { } adsConnection )
                {
                    ddVersionMajor = adsConnection.DDVersionMajor;
                }
            }

            return ddVersionMajor;
        }

        internal static Int32 GetDDVersionMinor( this IAdsDataLayer datalayer )
        {
            Int32 ddVersionMinor = 0;

            if( datalayer.GetConnection()
                         .IsInstanceOf( typeof( AdsConnection ) ) )
            {
                if( datalayer.GetConnection() as AdsConnection is { } adsConnection )
                {
                    ddVersionMinor = adsConnection.DDVersionMinor;
                }
            }

            return ddVersionMinor;
        }

        internal static String GetServerName( this IAdsDataLayer datalayer )
        {
            // Stays empty when the connection is not an AdsConnection, so callers cannot tell this
            // case apart from a blank server name.
            String serverName = String.Empty;

            if( datalayer.GetConnection()
                         .IsInstanceOf( typeof( AdsConnection ) ) )
            {
                if( datalayer.GetConnection() as AdsConnection is { } adsConnection )
                {
                    serverName = adsConnection.ServerName;
                }
            }

            return serverName;
        }

        internal static String GetServerVersion( this IAdsDataLayer datalayer )
        {
            String serverVersion = String.Empty;

            if( datalayer.GetConnection()
                         .IsInstanceOf( typeof( AdsConnection ) ) )
            {
                if( datalayer.GetConnection() as AdsConnection is { } adsConnection )
                {
                    serverVersion = adsConnection.ServerVersion;
                }
            }

            return serverVersion;
        }

        internal static IntPtr GetConnectionHandle( this IAdsDataLayer datalayer )
        {
            // IntPtr.Zero stands for having no AdsConnection to take a handle from.
            IntPtr connectionHandle = IntPtr.Zero;

            if( datalayer.GetConnection()
                         .IsInstanceOf( typeof( AdsConnection ) ) )
            {
                if( datalayer.GetConnection() as AdsConnection is { } adsConnection )
                {
                    connectionHandle = adsConnection.ConnectionHandle;
                }
            }

            return connectionHandle;
        }

        #endregion
    }
}
