// Stand-in for the Windows transport identity the callers of the billing and master data services carry: Mono's
// WCF has none, and their clients set no user name. A request without the user-name header gets one naming the
// login of this machine's user, which 028's UserNameCredentialsInspector then takes as the caller.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Service.Core.Host;
using sytevel.Service.Core.Security;

namespace sytevel.Service.Abrechnungsdienst
{
    public class WindowsLoginInspector : IDispatchMessageInspector, IEndpointBehavior
    {
        /// <summary>
        /// The login sent for callers without one (a registration prefix of five digits, then the user).
        /// </summary>
        private static readonly string Login = "00000" + Environment.UserName;

        /// <summary>
        /// Opens the service's contract at net.tcp://127.0.0.1:port/ServiceClass/Contract like ObjectServiceHost.Open,
        /// with this login added before the host opens.
        /// </summary>
        public static ServiceHost Open(Type serviceType, Type contract, int port)
        {
            var host = new ServiceHost(serviceType, new Uri($"net.tcp://127.0.0.1:{port}/{serviceType.Name}/"));
            var endpoint = host.AddServiceEndpoint(contract, ObjectServiceHost.CreateBinding(), contract.Name);
            endpoint.Behaviors.Add(new UserNameCredentialsInspector(null));
            endpoint.Behaviors.Add(new WindowsLoginInspector());
            host.Open();
            return host;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (request.Headers.FindHeader(UserNameCredentialsHeader.Name, UserNameCredentialsHeader.Namespace) < 0)
            {
                request.Headers.Add(MessageHeader.CreateHeader(UserNameCredentialsHeader.Name, UserNameCredentialsHeader.Namespace, new[] { Login, string.Empty }));
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Insert(0, this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
