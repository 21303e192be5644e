/*
 * Routes XPO's Advantage provider factory to AdsConnectionProvider, so stores created through the
 * factory get the progress-based timeout extension.
 */
using System;
using System.Data;
using DevExpress.Xpo.DB;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsProviderFactory : AdvantageProviderFactory
    {
        public override IDataStore CreateProviderFromConnection(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            return AdsConnectionProvider.CreateProviderFromConnection(connection, autoCreateOption);
        }
        public override IDataStore CreateProviderFromString(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            return AdsConnectionProvider.CreateProviderFromString(connectionString, autoCreateOption, out objectsToDisposeOnDisconnect);
        }
        /// <summary>
        /// Must stay equal to the key the provider registers under, or XPO will not match the two.
        /// </summary>
        public override string ProviderKey { get { return AdsConnectionProvider.XpoProviderTypeString; } }
    }
}
