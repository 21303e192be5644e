/*
 * An abstract duplex variant of the cloud-service object service. It adds a static accessor for
 * the callback channel of the calling client.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo.Service.Contract;
using System.ServiceModel;

namespace sytevel.Service.Core.Xpo.Service
{
    public abstract class CloudServiceObjectDuplexService : CloudServiceObjectService
    {
        protected CloudServiceObjectDuplexService()
        {
        }

        #region +++++ Callback
        /// <summary>
        /// Gibt die Serice-Callback-Methoden zum Client zurück.
        /// </summary>
        public static IServiceCallback Callback
        {
            // OperationContext.Current is used without a null check, so outside a running
            // operation this throws NullReferenceException.
            get { return System.ServiceModel.OperationContext.Current.GetCallbackChannel<IServiceCallback>(); }
        }
        #endregion
    }
}
