using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo.Service;

namespace sytevel.Client.Core.Xpo.Service
{
    /// <summary>
    /// Data layer of a cached object service client; sessions on it find their client (IClientDataLayer).
    /// </summary>
    public class ClientDataLayer : SimpleDataLayer, IClientDataLayer
    {
        public ClientDataLayer(ICachedObjectServiceClient client, XPDictionary dictionary, IDataStore provider)
            : base(dictionary, provider)
        {
            Client = client;
        }

        public ICachedObjectServiceClient Client { get; private set; }

        public TServiceClient GetClient<TServiceClient>() where TServiceClient : class, ICachedObjectServiceClient
        {
            return Client as TServiceClient;
        }
    }
}
