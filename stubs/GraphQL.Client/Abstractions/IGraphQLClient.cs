// Replacement of GraphQL.Client.Abstractions.IGraphQLClient (GraphQL.Client package, not served here).
using System.Threading;
using System.Threading.Tasks;

namespace GraphQL.Client.Abstractions
{
    /// <summary>
    /// Unlike the package's interface, this stub declares no CreateSubscriptionStream members, so
    /// it has no subscriptions.
    /// </summary>
    public interface IGraphQLClient
    {
        Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default);

        Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }
}
