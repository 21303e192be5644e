// Stand-in for the Asello till API (an outside service): start with the port to listen on, 127.0.0.1 only.
using System;

namespace AselloServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: AselloServer <port>");
                return 1;
            }

            using (var server = new AselloApiServer(port))
            {
                server.Start();
                Console.WriteLine("Asello API stand-in on http://127.0.0.1:" + port + "/ (Enter ends it)");
                Console.ReadLine();
            }

            return 0;
        }
    }
}
