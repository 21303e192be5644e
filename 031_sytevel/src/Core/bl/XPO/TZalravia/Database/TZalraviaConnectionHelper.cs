/*
 * Builds connection strings for the TPBCL.ADD database in the configured database folder and turns
 * them into data layers. Each layer factory gets or takes a connection string, asks the base
 * helper for an ADS data store plus objects to dispose on disconnect, logs the connection string
 * without its password, and wraps the store in a TZalravia layer. Overloads without a user ID fall
 * back to one fixed user ID string.
 */
using System;
using System.Reflection;
using System.Security;
using DevExpress.Xpo.DB;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Service.Core.Xpo.Ads;
using SA = System.Reflection;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public abstract class TZalraviaConnectionHelper : AdsConnectionHelper
    {
        #region METHODS

        /// <summary>
        /// Validates the registration first, throwing when it is not a valid registration number,
        /// and then rejects an empty userID. It returns whatever connection string the connection
        /// attempt wrote to its out parameter.
        /// </summary>
        public static SecureString GetConnectionString(String registration, IConfigurationSettings configurationSettings, String userID, Boolean isReadyOnly = false)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));
            registration.IsValidRegistrationNo(throwOnException: true);

            if (String.IsNullOrEmpty(userID) == true)
            {
                throw new ArgumentNullException(nameof(userID), "Die UserID darf nicht leer sein.");
            }

            SecureString secureConnectionString = null;
            // The database folder and server type both come from the configuration. Only the
            // folder is checked for emptiness.
            var folder = configurationSettings.GetDatabaseDirectory();
            var serverType = configurationSettings.GetDatabaseServerType();
            if (String.IsNullOrEmpty(folder) == true)
            {
                throw new ApplicationException(String.Format(
                    "Die Konfiguration der Datenquelle ist erforderlich."));
            }

            // The data source is the configured folder followed by "\TPBCL.ADD". The registration
            // is used as the server-side alias, and auto-discovery is enabled. The configured
            // server type is cast directly to AdsServerType.
            using (var connectionInfo = new AdsConnectionInfo()
            {
                DataSource = $"{folder}\\{"TPBCL.ADD"}",
                ServerSideAlias = registration,
                ServerType = (global::sytevel.Service.Core.Xpo.Ads.Enumerations.AdsServerType)serverType,
                UserID = userID,
                IsReadOnly = isReadyOnly,
                AutoDiscovery = true
            })
            {
                // The boolean result of the attempt is not used. The connection info object is
                // disposed once the string has been obtained.
                connectionInfo.AdsTryConnect(out secureConnectionString);
            }

            return secureConnectionString;
        }

        public static TZalraviaDataLayer GetTZalraviaDataLayer(IAccountInfo accountInfo, AutoCreateOption autocreateOption)
        {
            // Uses the fixed default user ID string and no persistent-object assemblies.
            return GetTZalraviaDataLayer(accountInfo, "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0", autocreateOption);
        }

        public static TZalraviaDataLayer GetTZalraviaDataLayer(IAccountInfo accountInfo, Assembly[] persistentObjectsAssemblies, AutoCreateOption autocreateOption)
        {
            // Same default user ID string, but with the caller's persistent-object assemblies.
            return GetTZalraviaDataLayer(accountInfo, "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0", persistentObjectsAssemblies, autocreateOption);
        }

        public static TZalraviaDataLayer GetTZalraviaDataLayer(IAccountInfo accountInfo, String userID, AutoCreateOption autocreateOption)
        {
            // A null assembly list makes the core overload call the layer constructor that takes
            // no assemblies.
            return GetTZalraviaDataLayer(accountInfo, userID, null, autocreateOption);
        }

        public static TZalraviaDataLayer GetTZalraviaDataLayer(IAccountInfo accountInfo, String userID, Assembly[] persistentObjectsAssemblies, AutoCreateOption autocreateOption)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, nameof(accountInfo));
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(userID, nameof(userID));

            TZalraviaDataLayer dataLayer = null;

            // The connection string is always built from the account's registration and
            // configuration, so both must pass the checks in GetConnectionString.
            SecureString connectionString = GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, userID);
            IDisposable[] disposeOnDisconnect;
            // The provider and its disposables are created together and passed into the new layer
            // along with it.
            IDataStore adsProvider = GetAdsProvider(connectionString, autocreateOption, out disposeOnDisconnect);
            // Only the password-free form of the connection string is logged, at Trace level.
            Logging.Write(String.Format("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString)), LoggingSeverity.Trace);
            
            if (persistentObjectsAssemblies == null)
            {
                dataLayer = new TZalraviaDataLayer(accountInfo, adsProvider, disposeOnDisconnect);
            }
            else
            {
                dataLayer = new TZalraviaDataLayer(accountInfo, persistentObjectsAssemblies, adsProvider, disposeOnDisconnect);
            }

            return dataLayer;
        }

        /// <summary>
        /// Uses a connection string supplied by the caller instead of building one, so no
        /// registration or folder validation takes place here.
        /// </summary>
        public static TZalraviaDataLayer GetTZalraviaDataLayer(IAccountInfo accountInfo, SecureString connectionString, AutoCreateOption autocreateOption)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, nameof(accountInfo));
            ExceptionFactory.ThrowIfArgumentIsNull(connectionString, nameof(connectionString));

            IDisposable[] disposeOnDisconnect;
            IDataStore adsProvider = GetAdsProvider(connectionString, autocreateOption, out disposeOnDisconnect);
            Logging.Write(String.Format("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString)), LoggingSeverity.Trace);

            return new TZalraviaDataLayer(accountInfo, adsProvider, disposeOnDisconnect);
        }

        /// <summary>
        /// Builds its connection string the same way as GetTZalraviaDataLayer, but creates a
        /// TZalraviaSimpleDataLayer that receives only the registration, not the whole account.
        /// </summary>
        public static TZalraviaSimpleDataLayer GetTZalraviaSimpleDataLayer(IAccountInfo accountInfo, String userID, AutoCreateOption autocreateOption)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, nameof(accountInfo));
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(userID, nameof(userID));

            SecureString connectionString = GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, userID);
            IDisposable[] disposeOnDisconnect;
            IDataStore adsProvider = GetAdsProvider(connectionString, autocreateOption, out disposeOnDisconnect);
            Logging.Write(String.Format("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString)), LoggingSeverity.Trace);

            return new TZalraviaSimpleDataLayer(accountInfo.Registration, adsProvider, disposeOnDisconnect);
        }

        /// <summary>
        /// Takes the registration and configuration separately instead of an account, plus a ready
        /// connection string. The registration is checked only for null or empty, not for validity.
        /// </summary>
        public static TZalraviaDataLayer GetTZalraviaPublicDataLayer(String registration, IConfigurationSettings configurationSettings, SecureString connectionString, AutoCreateOption autocreateOption)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));
            ExceptionFactory.ThrowIfArgumentIsNull(connectionString, nameof(connectionString));

            IDisposable[] disposeOnDisconnect;
            IDataStore adsProvider = GetAdsProvider(connectionString, autocreateOption, out disposeOnDisconnect);
            Logging.Write(String.Format("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString)), LoggingSeverity.Trace);

            return new TZalraviaDataLayer(registration, configurationSettings, adsProvider, disposeOnDisconnect);
        }

        #endregion
    }
}
