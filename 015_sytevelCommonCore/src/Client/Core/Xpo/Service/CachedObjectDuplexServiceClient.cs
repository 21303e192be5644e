using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Client.Core.Xpo.Service
{
    /// <summary>
    /// Cached object service client whose service calls back (IServiceCallback) to callbackInstance; otherwise
    /// as CachedObjectServiceClient&lt;TContract&gt;, whose Client and GetClient find it once registered.
    /// </summary>
    public class CachedObjectDuplexServiceClient<TContract> : DuplexClientBase<TContract>, ICachedObjectServiceClient where TContract : class, ICachedObjectDuplexService
    {
        private IDataLayer clientDataLayer;

        public CachedObjectDuplexServiceClient(InstanceContext callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        public CachedObjectDuplexServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        protected static void RegisterClient(ICachedObjectServiceClient client)
        {
            CachedObjectServiceClient<TContract>.Client = client;
        }

        public IClientChannel ClientChannel
        {
            get { return InnerChannel; }
        }

        public ICachedObjectService ClientObjectChannel
        {
            get { return Channel; }
        }

        public IDataLayer ClientDataLayer
        {
            get { return clientDataLayer ?? (clientDataLayer = new ClientDataLayer(this, GetDictionary(), new CachedDataStoreClient(Channel))); }
        }

        /// <summary>
        /// Closes the channel, or aborts it when the close is not confirmed in the binding's close timeout (Mono's
        /// duplex net.tcp sessions never confirm it).
        /// </summary>
        public void Dispose()
        {
            try
            {
                ((ICommunicationObject)this).Close(Endpoint.Binding.CloseTimeout);
            }
            catch (System.TimeoutException)
            {
                Abort();
            }
        }

        public TContract GetChannel()
        {
            return Channel;
        }

        public IContractType GetChannel<IContractType>() where IContractType : class, ICachedObjectService
        {
            return Channel as IContractType;
        }

        public UnitOfWork GetClientUnitOfWork()
        {
            return new XPUnitOfWork(ClientDataLayer);
        }

        /// <summary>
        /// The persistent classes the client works with; clients of a model override it.
        /// </summary>
        protected virtual XPDictionary GetDictionary()
        {
            return XpoDefault.GetDictionary();
        }
    }
}
