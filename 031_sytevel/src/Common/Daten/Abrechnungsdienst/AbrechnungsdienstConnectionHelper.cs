/*
 * Builds the connection to the Abrechnungsdienst ADS database from the current account's settings
 * and wraps it in an XPO data layer. GetConnectionString reads the YouCASH data directory and
 * server type from the account of the default TZalravia data layer. It adds the user and password
 * from Settings and lets AdsTryConnect return the connection string. GetAbrechnungsdienstDataLayer
 * calls it, opens an ADS store with it and maps the persistent classes of the assembly holding
 * Company.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Daten;
using sytevel.Config.Service.SYREVAN.Abrechnungsdienst;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Service.Core.CloudService;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using System;
using System.IO;
using System.Reflection;
using System.Security;

namespace sytevel.Common.Daten.Abrechnungsdienst
{
    internal abstract class AbrechnungsdienstConnectionHelper : AdsConnectionHelper
    {
        #region [Logger]

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region [Public Static Methods]

        public static SecureString GetConnectionString()
        {
            SecureString connectionString = null;
            try
            {
                var settings = new Settings();
                var accountInfo = CurrentEnvironment.GetAccountInfo(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().Registration);
                var dataDirectory = accountInfo.ConfigurationSettings.GetValue("YouCASH", "Data Directory", string.Empty);
                // Missing keys fall back to an empty directory and to server type 3, which is cast
                // unchanged to AdsServerType.
                var serverType = accountInfo.ConfigurationSettings.GetValue("YouCASH", "ADS Server Type", 3);

                // DataSource names the YouCASH.ADD file itself, and ServerSideAlias takes its
                // parent folder name: directory D:\Daten\Praxis gives D:\Daten\Praxis\YouCASH.ADD
                // and alias Praxis.
                dataDirectory = Path.Combine(dataDirectory, "YouCASH.ADD");

                var dirInfo = new DirectoryInfo(dataDirectory);
                var conInfo = new AdsConnectionInfo
                {
                    DataSource = dataDirectory,
                    ServerType = (AdsServerType)serverType,
                    UserID = settings.UserID,
                    Password = settings.Password.ToSecureString(),
                    ServerSideAlias = dirInfo.Parent.Name,
                    AutoDiscovery = true,
                };
                using (conInfo)
                {
                    conInfo.AdsTryConnect(out connectionString);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return connectionString;
        }

        public static AdsDataLayer GetAbrechnungsdienstDataLayer(
            AutoCreateOption autocreateOption)
        {
            AdsDataLayer result = null;

            try
            {
                var connectionString = GetConnectionString();
                IDisposable[] disposableObject;
                // The disposables produced with the store are passed on to AdsDataLayer together
                // with it.
                var dataStore = GetAdsProvider(connectionString, autocreateOption, out disposableObject);
                var xpDictionary = new ReflectionDictionary();
                xpDictionary.CollectClassInfos(typeof(Company).Assembly);

                // Only the password-stripped form of the connection string reaches the log.
                logger.Debug("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString));
                result = new AdsDataLayer(xpDictionary, dataStore, disposableObject);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        #endregion
    }
}
