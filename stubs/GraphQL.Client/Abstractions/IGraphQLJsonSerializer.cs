// Replacement of GraphQL.Client.Abstractions.IGraphQLJsonSerializer (GraphQL.Client package, not served here).
namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);

        GraphQLResponse<TResponse> DeserializeResponse<TResponse>(string json);
    }
}
