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
    /// WCF client of a cached object service: its data layer (ClientDataLayer) sends the statements of its
    /// units of work to the service's cached data store.
    /// </summary>
    public class CachedObjectServiceClient<TContract> : ClientBase<TContract>, ICachedObjectServiceClient where TContract : class, ICachedObjectService
    {
        private IDataLayer clientDataLayer;

        public CachedObjectServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        public CachedObjectServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        /// <summary>
        /// The client registered last for this contract, duplex clients included (one for the whole process,
        /// so tasks on other threads reach it too).
        /// </summary>
        public static ICachedObjectServiceClient Client { get; internal set; }

        protected static void RegisterClient(ICachedObjectServiceClient client)
        {
            Client = client;
        }

        public static TClient GetClient<TClient>() where TClient : class, ICachedObjectServiceClient
        {
            return Client as TClient;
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
