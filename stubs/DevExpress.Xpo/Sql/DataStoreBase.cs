// Stands in for DevExpress XPO: registration of data store providers by key (a creation delegate
// and a provider factory per key) and the base of the Advantage provider factories.
using System;
using System.Collections.Generic;
using System.Data;

namespace DevExpress.Xpo.DB
{
    public delegate IDataStore DataStoreCreationFromStringDelegate(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect);

    /// <summary>Creates a data store over a connection or a connection string.</summary>
    public abstract class ProviderFactory
    {
        public abstract IDataStore CreateProviderFromConnection(IDbConnection connection, AutoCreateOption autoCreateOption);
        public abstract IDataStore CreateProviderFromString(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect);
        public abstract string ProviderKey { get; }
    }

    /// <summary>The registered providers, by provider key.</summary>
    public abstract class DataStoreBase
    {
        private static readonly Dictionary<string, DataStoreCreationFromStringDelegate> providers = new Dictionary<string, DataStoreCreationFromStringDelegate>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, ProviderFactory> factories = new Dictionary<string, ProviderFactory>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterDataStoreProvider(string providerKey, DataStoreCreationFromStringDelegate createFromStringDelegate)
        {
            lock (providers) providers[providerKey] = createFromStringDelegate;
        }

        public static void RegisterFactory(ProviderFactory providerFactory)
        {
            lock (factories) factories[providerFactory.ProviderKey] = providerFactory;
        }
    }

    /// <summary>Base of the Advantage provider factories (the suite's own one creates the providers).</summary>
    public abstract class AdvantageProviderFactory : ProviderFactory { }
}
