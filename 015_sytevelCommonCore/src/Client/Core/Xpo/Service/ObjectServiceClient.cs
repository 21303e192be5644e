using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Client.Core.Xpo.Service
{
    /// <summary>
    /// WCF client of an object service. It is itself the serializable object layer of its client object layer,
    /// so units of work from GetClientUnitOfWork load and commit their objects through the service.
    /// </summary>
    public class ObjectServiceClient<TContract> : ClientBase<TContract>, IObjectServiceClient where TContract : class, IObjectService
    {
        private IObjectLayer clientObjectLayer;

        public ObjectServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        public ObjectServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new UserNameCredentialsHeader(ClientCredentials));
        }

        /// <summary>
        /// The client registered last for this contract, duplex clients included (one for the whole process, so
        /// tasks on other threads reach it too).
        /// </summary>
        public static IObjectServiceClient Client { get; internal set; }

        protected static void RegisterClient(IObjectServiceClient client)
        {
            Client = client;
        }

        /// <summary>
        /// The failed sign-in in the exception's chain (credentials or certificate refused), or null when the
        /// error has another cause. Fault 1001 is the refusal of the service's user-name validator.
        /// </summary>
        public static Exception GetAuthenticationException(Exception exception)
        {
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e is SecurityAccessDeniedException || e is MessageSecurityException || e is SecurityNegotiationException
                    || (e is FaultException fault && fault.Code != null && fault.Code.Name == "1001"))
                {
                    return e;
                }
            }

            return null;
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
