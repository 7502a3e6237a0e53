// Replacement of GraphQL.GraphQLError (GraphQL.Client package, not served here).
namespace GraphQL
{
    public class GraphQLError
    {
        public string Message { get; set; }

        public object[] Path { get; set; }

        public Map Extensions { get; set; }
    }
}
