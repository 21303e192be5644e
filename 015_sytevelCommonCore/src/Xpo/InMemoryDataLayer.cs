/*
 * A ThreadSafeDataLayer over an in-memory store that also fits the IDBDataLayer shape. It exposes
 * the store through ConnectionProvider. Its connection string, data directory and dispose list
 * throw NotSupportedException.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using NLog;

using System;
using System.Security;

namespace sytevel.Common.Core.Xpo
{
    public class InMemoryDataLayer : ThreadSafeDataLayer, IDBDataLayer, IDataLayer
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();

        public InMemoryDataLayer(XPDictionary dictionary, IDataStore provider) : base(dictionary, provider)
        {
        }


        public bool ClearOnDispose { get; set; }

        /// <summary>
        /// The explicit implementation returns the base class's store, which is the provider given
        /// to the constructor.
        /// </summary>
        IDataStore IDBDataLayer.ConnectionProvider { get => ConnectionProvider; }
        public SecureString ConnectionString => throw new NotSupportedException();

        public IDisposable[] ObjectsToDisposeOnDisconnect => throw new NotSupportedException();
        public string DataSourceDirectory { get => throw new NotSupportedException(); }
    }
}
