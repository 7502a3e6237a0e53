// Replacement of GraphQL.Client.Http.GraphQLHttpClient (GraphQL.Client package, not served here):
// posts the request as JSON to the endpoint over HttpClient and reads the response's data and errors.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions;

namespace GraphQL.Client.Http
{
    /// <summary>
    /// Unlike the package's client, this stub has no Options, websocket or subscription support,
    /// and it only posts the request over HTTP.
    /// </summary>
    public class GraphQLHttpClient : IGraphQLClient, IDisposable
    {
        private readonly IGraphQLJsonSerializer serializer;

        public GraphQLHttpClient(string endPoint, IGraphQLJsonSerializer serializer)
        {
            EndPoint = new Uri(endPoint);
            this.serializer = serializer;
        }

        public Uri EndPoint { get; }

        public HttpClient HttpClient { get; } = new HttpClient();

        public Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            return SendAsync<TResponse>(request, cancellationToken);
        }

        public Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            return SendAsync<TResponse>(request, cancellationToken);
        }

        private async Task<GraphQLResponse<TResponse>> SendAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken)
        {
            var content = new StringContent(serializer.SerializeToString(request), Encoding.UTF8, "application/json");
            using (var response = await HttpClient.PostAsync(EndPoint, content, cancellationToken).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new GraphQLHttpRequestException(response.StatusCode, response.Headers, body);
                }

                // The package's client returns a response that also carries the HTTP status code
                // and headers; this stub returns only what the serializer reads from the body.
                return serializer.DeserializeResponse<TResponse>(body);
            }
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
