/*
 * Builds ADS data access objects for XPO from a SecureString connection string: an XPO-style
 * string that names the extended provider, a raw IDataStore, or a data layer wrapping one. Both
 * layer methods go through GetAdsProvider, so each layer receives the connection objects that the
 * provider created and disposes of them on disconnect.
 */
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Extensions;
using System;
using System.Reflection;
using System.Security;

namespace sytevel.Service.Core.Xpo.Ads
{
    public abstract class AdsConnectionHelper
    {
        /// <summary>
        /// Prefixes the plain text with XpoProvider=AdvantageExtended so XPO resolves the provider
        /// registered by AdsConnectionProvider; the result is an ordinary, unprotected string.
        /// </summary>
        public static string GetXpoProviderConnectionString(SecureString connectionString)
        {
            return string.Format("XpoProvider={0};{1}", AdsConnectionProvider.XpoProviderTypeString, connectionString.ToUnsecureString());
        }
        public static IDataStore GetAdsProvider(SecureString connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            objectsToDisposeOnDisconnect = null;
            return new AdsProviderFactory().CreateProviderFromString(connectionString.ToUnsecureString(), autoCreateOption, out objectsToDisposeOnDisconnect);
        }
        public static AdsDataLayer GetAdsDataLayer(SecureString connectionString, Assembly persistentObjectAssembly, AutoCreateOption autocreateOption)
        {
            IDataStore provider = GetAdsProvider(connectionString, autocreateOption, out IDisposable[] objectsToDisposeOnDisconnect);
            XPDictionary dictionary = new ReflectionDictionary();
            // Registers the persistent classes of the given assembly so the layer can map them to
            // tables.
            dictionary.CollectClassInfos(persistentObjectAssembly);
            return new AdsDataLayer(dictionary, provider, objectsToDisposeOnDisconnect);
        }

        public static AdsSimpleDataLayer GetAdsSimpleDataLayer(SecureString connectionString, AutoCreateOption autocreateOption)
        {
            IDataStore provider = GetAdsProvider(connectionString, autocreateOption, out IDisposable[] objectsToDisposeOnDisconnect);
            return new AdsSimpleDataLayer(provider, objectsToDisposeOnDisconnect);
        }
    }
}
