// Replacement of GraphQL.GraphQLResponse<T> (GraphQL.Client package, not served here).
namespace GraphQL
{
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }

        public GraphQLError[] Errors { get; set; }

        public Map Extensions { get; set; }
    }
}
