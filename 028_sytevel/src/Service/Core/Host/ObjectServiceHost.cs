using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Service.Core.Security;

namespace sytevel.Service.Core.Host
{
    /// <summary>
    /// Opens an object service on 127.0.0.1 over net.tcp without transport or message security (the binding
    /// Mono runs), at net.tcp://127.0.0.1:port/ServiceClass/Contract for each object service contract the
    /// class implements. Callers are checked by UserNameCredentialsInspector.
    /// </summary>
    public static class ObjectServiceHost
    {
        public static ServiceHost Open(Type serviceType, int port, System.IdentityModel.Selectors.UserNamePasswordValidator validator)
        {
            var host = new ServiceHost(serviceType, new Uri($"net.tcp://127.0.0.1:{port}/{serviceType.Name}/"));
            var credentialsInspector = new UserNameCredentialsInspector(validator);
            // One binding for all endpoints: Mono's net.tcp opens one listener per binding, and they share the port.
            NetTcpBinding binding = CreateBinding();

            foreach (Type contract in serviceType.GetInterfaces().Where(i => i.GetCustomAttribute<ServiceContractAttribute>(false) != null
                && (typeof(IObjectService).IsAssignableFrom(i) || typeof(ICachedObjectService).IsAssignableFrom(i))))
            {
                host.AddServiceEndpoint(contract, binding, contract.Name).Behaviors.Add(credentialsInspector);
            }

            host.Open();
            return host;
        }

        /// <summary>
        /// The binding of the host's endpoints, for clients too; object data can be large.
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // Mono's duplex sessions never confirm a close; the duplex clients abort after this.
            binding.CloseTimeout = TimeSpan.FromSeconds(5);
            return binding;
        }
    }
}
