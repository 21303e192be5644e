/*
 * An abstract base for duplex services, with one instance per client session. It exposes the
 * callback channel of the client making the current call.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.Xpo.Service.Contract;
using System.ServiceModel;

namespace sytevel.Service.Core.Xpo.Service
{
    /// <summary>
    /// Basisklasse für Dienste, welche Duplexfähig sind.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public abstract class ObjectDuplexService : ObjectService
    {
        #region +++++ Callback
        /// <summary>
        /// Gibt die Dienst-Rückrufmethoden zum Client zurück.
        /// </summary>
        public static IServiceCallback Callback
        {
            // Returns null when there is no operation context, because of the null-conditional
            // operator.
            get { return System.ServiceModel.OperationContext.Current?.GetCallbackChannel<IServiceCallback>(); }
        }
        #endregion

        protected ObjectDuplexService()
        {
        }
    }
}
