using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace sytevel.Client.Core.Xpo.Service
{
    /// <summary>
    /// Sends the user name and password set in the client's ClientCredentials.UserName with every request, for
    /// hosts whose binding carries no credentials (Mono's WCF has no message security); the host checks them
    /// before the service is created (028 UserNameCredentialsInspector). A client that signs in with Windows
    /// credentials (ClientCredentials.Windows.ClientCredential) sends those the same way, and the host checks them
    /// like a user-name sign-in. Nothing is sent without a user name.
    /// </summary>
    public sealed class UserNameCredentialsHeader : IEndpointBehavior, IClientMessageInspector
    {
        public const string Name = "UserNameCredentials";

        public const string Namespace = "urn:sytevel:service:credentials";

        private readonly ClientCredentials credentials;

        public UserNameCredentialsHeader(ClientCredentials credentials)
        {
            this.credentials = credentials;
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            string userName = credentials.UserName.UserName;
            string password = credentials.UserName.Password;
            if (string.IsNullOrEmpty(userName))
            {
                userName = credentials.Windows.ClientCredential?.UserName;
                password = credentials.Windows.ClientCredential?.Password;
            }

            if (!string.IsNullOrEmpty(userName))
            {
                request.Headers.Add(MessageHeader.CreateHeader(Name, Namespace, new[] { userName, password ?? string.Empty }));
            }

            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
