using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Service.Core.Host
{
    /// <summary>
    /// The cached object service the host offers: the duplex cached object service over an in-memory store kept
    /// for the process (ICachedObjectService and ICachedObjectDuplexService endpoints).
    /// </summary>
    public class HostCachedObjectService : CachedObjectDuplexService
    {
        static HostCachedObjectService()
        {
            ServiceDataStore = new DataCacheRoot(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema));
        }

        /// <summary>
        /// Classes are found by name as clients send them.
        /// </summary>
        protected override XPDictionary GetDictionary()
        {
            return new XPReflectionDictionary();
        }
    }
}
