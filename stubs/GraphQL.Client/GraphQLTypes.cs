// Stand-in for the GraphQL.Client packages (GraphQL.Primitives / GraphQL.Client.Abstractions):
// the request and response shapes of a GraphQL call over HTTP.
using System.Threading;
using System.Threading.Tasks;

namespace GraphQL
{
    /// <summary>A GraphQL document with its operation name and variables, sent as one JSON object.</summary>
    public class GraphQLRequest
    {
        public string Query { get; set; }
        public string OperationName { get; set; }
        public object Variables { get; set; }
    }

    /// <summary>The JSON answer of a GraphQL server: data and/or errors.</summary>
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; }
    }
}

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLClient
    {
        Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default);
        Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }
}

namespace GraphQL.Client.Abstractions.Websocket
{
    /// <summary>Turns requests into JSON text and JSON answers into responses.</summary>
    public interface IGraphQLWebsocketJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);
        Task<GraphQLResponse<TResponse>> DeserializeFromUtf8StreamAsync<TResponse>(System.IO.Stream stream, CancellationToken cancellationToken);
    }
}
