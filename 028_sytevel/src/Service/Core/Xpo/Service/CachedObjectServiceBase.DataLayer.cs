using sytevel.Common.Core.Xpo.Service;

namespace sytevel.Service.Core.Xpo.Service
{
    public abstract partial class CachedObjectServiceBase
    {
        /// <summary>
        /// The layer on which the service works with objects itself (ExecuteAtServer, GetSessionUnitOfWork).
        /// The client's own reads and writes go to the cached data store and need no layer; a service without
        /// a dictionary has none (null).
        /// </summary>
        public virtual IServiceDataLayer DataLayer
        {
            get { return null; }
        }
    }
}
