// Stand-in Dateitransfer server (see DateitransferService.cs): DateitransferService.exe [port] [folder] [max file size in bytes]
using System;
using System.Globalization;
using System.ServiceModel;
using sytevel.Service.Core.Host;

namespace sytevel.Stubs.Dateitransfer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8740;
            if (args.Length > 1)
                DateitransferService.Folder = args[1];
            if (args.Length > 2)
                DateitransferService.MaxFileSize = double.Parse(args[2], CultureInfo.InvariantCulture);

            ServiceHost host = ObjectServiceHost.Open(typeof(DateitransferService), port, null);
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine("{0} at {1}", endpoint.Contract.Name, endpoint.Address.Uri);
            Console.WriteLine("Folder {0}. Press Enter to stop.", DateitransferService.Folder);
            Console.ReadLine();
            host.Close();
        }
    }
}
