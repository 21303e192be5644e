// Stand-in for the Windows transport identity the billing service's callers carry: Mono's WCF has none, and
// the billing client sets no user name. A request without the user-name header gets one naming the login of
// this machine's user, which 028's UserNameCredentialsInspector then takes as the caller.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using sytevel.Client.Core.Xpo.Service;

namespace sytevel.Service.Abrechnungsdienst
{
    public class WindowsLoginInspector : IDispatchMessageInspector, IEndpointBehavior
    {
        /// <summary>
        /// The login sent for callers without one (a registration prefix of five digits, then the user).
        /// </summary>
        private static readonly string Login = "00000" + Environment.UserName;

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
