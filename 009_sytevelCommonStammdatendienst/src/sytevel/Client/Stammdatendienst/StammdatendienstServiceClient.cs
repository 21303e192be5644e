/*
 * Client-side proxy for IStammdatendienstService. Create builds it from the configuration name in
 * Settings, with a ConsoleCallbackHandler receiving server callbacks, and passes it to
 * RegisterClient before returning it. GetDictionary supplies the XPO metadata dictionary for the
 * model around HPN.
 */
using System.ServiceModel;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Model;
using sytevel.Common.Stammdatendienst.Contract;
using sytevel.Client.Core.Xpo.Service;
using DevExpress.Xpo.Metadata;
using sytevel.Config.Client.Stammdatendienst;
using sytevel.Common.Stammdatendienst.Model;

namespace sytevel.Client.Stammdatendienst
{
    public class StammdatendienstServiceClient : ObjectDuplexServiceClient<IStammdatendienstService>
    {
        #region Constructor(s)

        public static StammdatendienstServiceClient Create()
        {
            Settings settings = new Settings();

            // Wrapping the handler in an InstanceContext lets the duplex channel deliver callbacks
            // to it; settings.ConfigurationName selects the endpoint configuration.
            StammdatendienstServiceClient serviceClient = new StammdatendienstServiceClient(new InstanceContext(new ConsoleCallbackHandler()), settings.ConfigurationName);

            RegisterClient(serviceClient);

            return serviceClient;
        }

        public StammdatendienstServiceClient(InstanceContext callbackInstance, string confName)
            : base(callbackInstance, confName, true)
        {
        }

        /// <summary>
        /// Alternative to the configuration-name constructor, taking the binding and endpoint
        /// address directly.
        /// </summary>
        public StammdatendienstServiceClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress, true)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the dictionary from typeof(HPN) as the reference type.
        /// </summary>
        protected override XPDictionary GetDictionary() { return sytevel.Common.Core.Xpo.XPReflectionDictionary.GetDictionary(typeof(HPN), true); }

        #endregion
    }
}
