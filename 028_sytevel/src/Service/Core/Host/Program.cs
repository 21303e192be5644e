using System;
using System.Collections.Generic;
using System.ServiceModel;
using sytevel.Config.Service.Core.Host;

namespace sytevel.Service.Core.Host
{
    /// <summary>
    /// Console service host: opens the services named in its config file and runs until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new Settings();
            System.IdentityModel.Selectors.UserNamePasswordValidator validator = string.IsNullOrEmpty(settings.UserNamePasswordValidator)
                ? null
                : (System.IdentityModel.Selectors.UserNamePasswordValidator)Activator.CreateInstance(Type.GetType(settings.UserNamePasswordValidator, true));

            var hosts = new List<ServiceHost>();
            int port = settings.Port;
            foreach (string serviceName in settings.Services.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ServiceHost host = ObjectServiceHost.Open(Type.GetType(serviceName.Trim(), true), port++, validator);
                hosts.Add(host);
                foreach (var endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("{0} at {1}", endpoint.Contract.Name, endpoint.Address.Uri);
                }
            }

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            hosts.ForEach(host => host.Close());
        }
    }
}
