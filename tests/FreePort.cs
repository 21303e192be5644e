using System.Net;
using System.Net.Sockets;

namespace sytevel.Tests
{
    /// <summary>A port on 127.0.0.1 that no one listens on, for a test's service host.</summary>
    internal static class FreePort
    {
        public static int Get()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
