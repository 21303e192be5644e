using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using GraphQL;
using HMR.GraphQL.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.GraphQL.Client.Abstractions;
using sytevel.Common.GraphQL.Client.Extensions;
using sytevel.Common.IdentityServer.Test.Extensions;
using Xunit;

namespace sytevel.Tests.GraphQLClient
{
    public class GraphQLClientTests
    {
        [Theory]
        [InlineData(600, false)]
        [InlineData(30, true)]
        public async Task Sends_a_query_with_a_bearer_token_renewed_near_expiry(int tokenLifetime, bool renewed)
        {
            var port = FreePort.Get();
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["GraphQLClientSettings:Endpoint"] = $"http://127.0.0.1:{port}/hmr2020/graphql",
                ["TestTokenServiceSettings:TokenLifetime"] = tokenLifetime.ToString()
            }).Build();
            var services = new ServiceCollection().AddLogging().AddTestTokenService(configuration)
                .AddGraphQLClient(configuration).BuildServiceProvider();

            using (var server = new HmrServer($"http://127.0.0.1:{port}/"))
            using (var client = services.GetRequiredService<IGraphQLHttpClient>())
            {
                server.Start();
                await client.PrepareTokenAsync("00003", new string[0]);
                var first = client.HttpClient.DefaultRequestHeaders.Authorization.Parameter;

                // The server refuses calls without a valid Bearer JWT.
                var response = await client.SendQueryAsync<Dictionary<string, JsonElement>>(new GraphQLRequest
                {
                    Query = "query DiagnosegruppeListe { diagnosegruppeListe { kennung } }",
                    OperationName = "DiagnosegruppeListe"
                });
                Assert.Null(response.Errors);
                Assert.Equal("WS", response.Data["diagnosegruppeListe"][0].GetProperty("kennung").GetString());

                await client.PrepareTokenAsync("00004", new string[0]);
                Assert.Equal(renewed, first != client.HttpClient.DefaultRequestHeaders.Authorization.Parameter);
            }
        }
    }
}
