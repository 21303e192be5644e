/*
 * A WCF duplex service over a cached data store. Its XPO data layer is built on first use and then
 * kept in a static property that every instance of this class shares. Callback gives access to the
 * client that made the current call.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace sytevel.Service.Core.Xpo.Service
{
    public class CachedObjectDuplexService : CachedObjectServiceBase, ICachedObjectDuplexService
    {
        #region +++++ ServiceDataStore
        public static ICachedDataStore ServiceDataStore { get; protected set; }
        #endregion

        #region +++++ ServiceDataLayer
        public static IServiceDataLayer ServiceDataLayer { get; private set; }
        #endregion

        #region +++++ Callback
        public static IServiceCallback Callback
        {
            // Returns null outside an operation because of the null-conditional operator. Inside
            // one, it returns the callback channel of the calling client.
            get { return System.ServiceModel.OperationContext.Current?.GetCallbackChannel<IServiceCallback>(); }
        }
        #endregion

        protected static IDisposable[] ObjectsToDisposeOnDisconnect { get; set; }

        /// <summary>
        /// ServiceDataStore is read each time an instance is constructed, so assigning it later
        /// only affects instances created afterwards.
        /// </summary>
        public CachedObjectDuplexService()
            : base(ServiceDataStore)
        {
        }

        #region +++++ DataLayer
        /// <summary>
        /// Builds the layer from GetDictionary and ServiceDataStore the first time it is read. The
        /// base GetDictionary throws NotSupportedException, so a derived class must override it.
        /// Later changes to ServiceDataStore do not reach a layer that already exists.
        /// </summary>
        public override IServiceDataLayer DataLayer
        {
            get
            {
                IServiceDataLayer dataLayer = ServiceDataLayer;
                if (dataLayer == null)
                {
                    XPDictionary dictionary = GetDictionary();
                    dataLayer = new ServiceDataLayer(this, dictionary, ServiceDataStore);
                    ServiceDataLayer = dataLayer;
                }
                return dataLayer;
            }
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
