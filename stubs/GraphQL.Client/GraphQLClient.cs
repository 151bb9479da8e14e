// Stand-in for GraphQL.Client (HTTP client, request/response types, Newtonsoft serializer): posts the query as JSON and reads the JSON result.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions;
using Newtonsoft.Json;

namespace GraphQL
{
    public class GraphQLRequest
    {
        [JsonProperty("query")] public string Query { get; set; }
        [JsonProperty("variables")] public object Variables { get; set; }
        [JsonProperty("operationName")] public string OperationName { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; }
    }

    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }
}

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);
        Task<GraphQLResponse<T>> DeserializeFromUtf8StreamAsync<T>(Stream stream, CancellationToken cancellationToken);
    }

    public interface IGraphQLClient
    {
        Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLJsonSerializer
    {
        public string SerializeToString(GraphQLRequest request) => JsonConvert.SerializeObject(request);

        public async Task<GraphQLResponse<T>> DeserializeFromUtf8StreamAsync<T>(Stream stream, CancellationToken cancellationToken)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return JsonConvert.DeserializeObject<GraphQLResponse<T>>(await reader.ReadToEndAsync(cancellationToken));
        }
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }
        public string MediaType { get; set; } = "application/json";
    }

    public class GraphQLHttpRequest : GraphQLRequest
    {
        public virtual HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer) =>
            new HttpRequestMessage(HttpMethod.Post, options.EndPoint)
            {
                Content = new StringContent(serializer.SerializeToString(this), Encoding.UTF8, options.MediaType)
            };
    }

    public class GraphQLHttpClient : IGraphQLClient, IDisposable
    {
        private readonly HttpClient httpClient = new HttpClient();

        public GraphQLHttpClient(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            Serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public GraphQLHttpClientOptions Options { get; }
        public IGraphQLJsonSerializer Serializer { get; }

        public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            var httpRequest = request as GraphQLHttpRequest ?? new GraphQLHttpRequest
            {
                Query = request.Query, Variables = request.Variables, OperationName = request.OperationName
            };
            using var message = httpRequest.ToHttpRequestMessage(Options, Serializer);
            using var response = await httpClient.SendAsync(message, cancellationToken);
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                using var reader = new StreamReader(stream);
                // The real GraphQL.Client throws GraphQLHttpRequestException, which carries the
                // status code, headers and body, on a failed status; this stub throws a plain
                // HttpRequestException with the status and body folded into its message.
                throw new HttpRequestException($"GraphQL request failed: {(int)response.StatusCode} {await reader.ReadToEndAsync(cancellationToken)}", null, response.StatusCode);
            }
            return await Serializer.DeserializeFromUtf8StreamAsync<T>(stream, cancellationToken);
        }

        public void Dispose() => httpClient.Dispose();
    }
}
