// Stand-in Stammdatendienst server (see StammdatendienstService.cs): StammdatendienstService.exe [port], default 8750;
// the service answers at net.tcp://127.0.0.1:<port>/StammdatendienstService/IStammdatendienstService.
using System;
using System.Globalization;
using System.ServiceModel;

namespace sytevel.Stubs.Stammdatendienst
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8750;
            ServiceHost host = StammdatendienstService.Open(port);
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine("{0} at {1}", endpoint.Contract.Name, endpoint.Address.Uri);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Abort();
        }
    }
}
