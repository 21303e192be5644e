// Stand-in for GraphQL.Client.Serializer.SystemTextJson: request and response JSON through
// System.Text.Json with the caller's options (converters), member names read case-insensitively.
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions.Websocket;

namespace GraphQL.Client.Serializer.SystemTextJson
{
    public class SystemTextJsonSerializer : IGraphQLWebsocketJsonSerializer
    {
        private readonly JsonSerializerOptions _options;

        public SystemTextJsonSerializer(JsonSerializerOptions options)
        {
            _options = new JsonSerializerOptions(options)
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            };
        }

        public string SerializeToString(GraphQLRequest request)
            => JsonSerializer.Serialize(new { query = request.Query, operationName = request.OperationName, variables = request.Variables }, _options);

        public async Task<GraphQLResponse<TResponse>> DeserializeFromUtf8StreamAsync<TResponse>(Stream stream, CancellationToken cancellationToken)
            => await JsonSerializer.DeserializeAsync<GraphQLResponse<TResponse>>(stream, _options, cancellationToken).ConfigureAwait(false);
    }
}
