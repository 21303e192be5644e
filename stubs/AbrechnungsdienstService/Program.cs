// Stand-in for the billing service host of the suite (not in this code): opens AbrechnungsdienstService on
// 127.0.0.1 until Enter is pressed.
using System;
using System.ServiceModel;

namespace sytevel.Service.Abrechnungsdienst
{
    public static class Program
    {
        /// <summary>
        /// Argument: the port (default 8745, as the client's endpoint abr01).
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost host = AbrechnungsdienstService.Open(args.Length > 0 ? int.Parse(args[0]) : 8745);
            foreach (var endpoint in host.Description.Endpoints)
            {
                Console.WriteLine("{0} at {1}", endpoint.Contract.Name, endpoint.Address.Uri);
            }
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Abort();
        }
    }
}
