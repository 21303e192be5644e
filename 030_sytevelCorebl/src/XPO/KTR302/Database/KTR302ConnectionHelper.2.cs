/*
 * Builds a DevExpress XPO data layer for the KTR302 tables on an Ads data store.
 * GetKTR302DataLayer first obtains a connection string by probing the data source with fixed CDX
 * table and ANSI character settings and auto discovery switched on. It then asks the inherited
 * GetAdsProvider for a data store plus a set of disposables, and registers every persistent class
 * from the assembly that contains KtrEntry. The resulting AdsDataLayer receives the dictionary,
 * provider and disposables together.
 */
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Core.bl.XPO.KTR302.Model;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using System;
using System.Reflection;
using System.Security;

namespace sytevel.Core.bl.XPO.KTR302.Database
{
    public abstract class KTR302ConnectionHelper : AdsConnectionHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the connection string that AdsTryConnect writes to its out parameter; the catch
        /// only rethrows, so any failure reaches the caller unchanged.
        /// </summary>
        static SecureString GetConnectionString(string datasource, AdsServerType serverType)
        {
            SecureString connectionString = null;
            try
            {
                #region ConnectionString

                AdsConnectionInfo ai = new AdsConnectionInfo();
                ai.DataSource = datasource;
                ai.ServerType = serverType;
                ai.TableType = AdsTableType.CDX;
                ai.CharType = AdsCharType.ANSI;
                ai.AutoDiscovery = true;

                // ai and ci refer to the same object, so the using block disposes the configured
                // info as soon as the connection attempt is done.
                using (AdsConnectionInfo ci = ai)
                {
                    ci.AdsTryConnect(out connectionString);
                }


                #endregion ConnectionString
            }
            catch (Exception)
            { throw; }
            return connectionString;
        }

        /// <summary>
        /// autocreateOption defaults to SchemaAlreadyExists, so unless a caller passes another
        /// option the layer expects the tables to exist already.
        /// </summary>
        public static AdsDataLayer GetKTR302DataLayer(string datasource, AdsServerType serverType, AutoCreateOption autocreateOption = AutoCreateOption.SchemaAlreadyExists)
        {
            AdsDataLayer dataLayer = null;
            try
            {
                #region ConnectionString

                SecureString secConnectionString = GetConnectionString(datasource, serverType);

                IDisposable[] disposables;
                IDataStore provider = GetAdsProvider(secConnectionString, autocreateOption, out disposables);
                // Logs the connection string with its password stripped, so the password never
                // appears in the debug log.
                logger.Debug("Initialize Database Layer '{0}'", AdsConnectionInfo.GetConnectionStringWithoutPassword(secConnectionString));

                #endregion ConnectionString

                XPDictionary xpDictionary = new ReflectionDictionary();
                // Registers every persistent class found in the KtrEntry assembly, not only
                // KtrEntry itself.
                xpDictionary.CollectClassInfos(typeof(KtrEntry).Assembly);

                // Create your Data Layer. Pass the provider and metadata to its constructor
                dataLayer = new AdsDataLayer(xpDictionary, provider, disposables);
            }
            catch (Exception)
            { throw; }
            return dataLayer;
        }
    }
}
