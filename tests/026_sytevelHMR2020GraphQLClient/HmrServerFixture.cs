using System;
using System.IO;
using System.Text.Json;
using HMR.GraphQL.Server;
using Xunit;

namespace sytevel.Tests.HMR
{
    /// <summary>
    /// Starts the HMR server stand-in once on the port that the clients' settings file names.
    /// </summary>
    public sealed class HmrServerFixture : IDisposable
    {
        private readonly HmrServer _server;

        public HmrServerFixture()
        {
            var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hmr2020settings.json")));
            var endpoint = new Uri(settings.RootElement.GetProperty("GraphQLClientSettings").GetProperty("Endpoint").GetString());
            _server = new HmrServer($"http://127.0.0.1:{endpoint.Port}/");
            _server.Start();
        }

        public void Dispose() => _server.Dispose();
    }

    [CollectionDefinition("HMR server")]
    public class HmrServerCollection : ICollectionFixture<HmrServerFixture>
    {
    }
}
