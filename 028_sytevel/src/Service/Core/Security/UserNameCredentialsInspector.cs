using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using sytevel.Client.Core.Xpo.Service;

namespace sytevel.Service.Core.Security
{
   /// <summary>
   /// Stands in for WCF's user-name authentication where the binding has no message security (Mono's WCF has
   /// none): reads the credentials the client sends in the UserNameCredentialsHeader, checks them with the
   /// validator the host is given and leaves the caller with the request, where
   /// ServiceBaseExtensions.Authenticate takes it. Without a validator the user name is taken as sent.
   /// </summary>
   public class UserNameCredentialsInspector : IDispatchMessageInspector, IEndpointBehavior
   {
      private const string CallerProperty = "sytevel.Service.Core.Caller";

      private readonly System.IdentityModel.Selectors.UserNamePasswordValidator validator;

      public UserNameCredentialsInspector(System.IdentityModel.Selectors.UserNamePasswordValidator validator)
      {
         this.validator = validator;
      }

      /// <summary>
      /// The identity that the check of this request left, or an anonymous one.
      /// </summary>
      internal static IIdentity GetCallerIdentity(OperationContext operationContext)
      {
         object identity = null;
         operationContext?.IncomingMessageProperties?.TryGetValue(CallerProperty, out identity);

         return identity as IIdentity ?? new GenericIdentity(string.Empty);
      }

      public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
      {
         int index = request.Headers.FindHeader(UserNameCredentialsHeader.Name, UserNameCredentialsHeader.Namespace);
         if (index >= 0)
         {
            string[] credentials = request.Headers.GetHeader<string[]>(index);
            validator?.Validate(credentials[0], credentials[1]);

            // Named as WCF names the identity a user-name validator has accepted, which the services expect.
            request.Properties[CallerProperty] = new GenericIdentity(credentials[0], "UserNamePasswordValidator");
         }

         return null;
      }

      public void BeforeSendReply(ref Message reply, object correlationState)
      {
      }

      public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
      {
         endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
      }

      public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
      {
      }

      public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
      {
      }

      public void Validate(ServiceEndpoint endpoint)
      {
      }
   }
}
