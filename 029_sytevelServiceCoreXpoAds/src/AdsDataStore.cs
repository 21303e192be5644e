/*
 * Wraps an IDataStore in XPO's DataCacheRoot and keeps the objects its provider created, disposing
 * of all of them when this store is disposed.
 */
using DevExpress.Xpo.DB;
using sytevel;
using System;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsDataStore : DataCacheRoot, IDisposable
    {
        public AdsDataStore(IDataStore dataStore, IDisposable[] objectsToDisposeOnDisconnect) : base(dataStore)
        {    
            ObjectsToDisposeOnDisconnect = objectsToDisposeOnDisconnect;
        }

        private IDisposable[] ObjectsToDisposeOnDisconnect { get; set; }

        public IDataStore NestedDataStore { get { return this.Nested; } }

        /// <summary>
        /// Returns null unless the wrapped store is an AdsConnectionProvider, so callers must check
        /// the result before using ADS-specific members.
        /// </summary>
        public AdsConnectionProvider GetAdsConnectionProvider()
        {
            if(Nested == null || !Nested.IsInstanceOf(typeof(AdsConnectionProvider)))
            {
                return null;
            }

            return (AdsConnectionProvider)this.Nested;
        }

        public void Dispose()
        {
            foreach (IDisposable disposable in ObjectsToDisposeOnDisconnect)
            {
                disposable.Dispose();
            }
        }
    }
}
