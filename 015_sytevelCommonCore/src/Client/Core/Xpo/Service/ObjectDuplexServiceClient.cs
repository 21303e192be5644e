using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Client.Core.Xpo.Service
{
    /// <summary>
    /// Object service client whose service calls back (IServiceCallback) to callbackInstance; otherwise as
    /// ObjectServiceClient&lt;TContract&gt;, where it also registers.
    /// </summary>
    public class ObjectDuplexServiceClient<TContract> : DuplexClientBase<TContract>, IObjectServiceClient where TContract : class, IObjectDuplexService
    {
        private IObjectLayer clientObjectLayer;

        /// <param name="useAsDefaultObjectLayer">Route XPO's default sessions through this client, as the
        /// object service clients of the model do (XpoDefault.ObjectLayer).</param>
        public ObjectDuplexServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, bool useAsDefaultObjectLayer)
            : base(callbackInstance, endpointConfigurationName)
        {
            Init(useAsDefaultObjectLayer);
        }

        public ObjectDuplexServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress, bool useAsDefaultObjectLayer)
            : base(callbackInstance, binding, remoteAddress)
        {
            Init(useAsDefaultObjectLayer);
        }

        private void Init(bool useAsDefaultObjectLayer)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));

            if (useAsDefaultObjectLayer)
            {
                XpoDefault.DataLayer = null;
                XpoDefault.Session = null;
                XpoDefault.ObjectLayer = new SerializableObjectLayerClient(this);
            }
        }

        protected static void RegisterClient(IObjectServiceClient client)
        {
            ObjectServiceClient<TContract>.Client = client;
        }

        public IObjectService ClientChannel
        {
            get { return Channel; }
        }

        public IObjectLayer ClientObjectLayer
        {
            get { return clientObjectLayer ?? (clientObjectLayer = new SerializableObjectLayerClient(this, GetDictionary())); }
        }

        public ISerializableObjectLayer ObjectLayer
        {
            get { return this; }
        }

        public string SelectData(string selects)
        {
            return Channel.SelectData(selects);
        }

        public int ModifyData(string dmlStatements)
        {
            return Channel.ModifyData(dmlStatements);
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

        public IContractType GetChannel<IContractType>() where IContractType : class, IObjectService
        {
            return Channel as IContractType;
        }

        public UnitOfWork GetClientUnitOfWork()
        {
            return new XPUnitOfWork(ClientObjectLayer);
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
