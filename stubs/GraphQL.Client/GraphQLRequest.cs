// Replacement of GraphQL.GraphQLRequest (GraphQL.Client package, not served here).
namespace GraphQL
{
    /// <summary>
    /// Unlike the package's request, this is a plain class rather than a dictionary of the
    /// request's keys, and it has no Extensions.
    /// </summary>
    public class GraphQLRequest
    {
        public GraphQLRequest()
        {
        }

        public GraphQLRequest(string query, object variables = null, string operationName = null)
        {
            Query = query;
            Variables = variables;
            OperationName = operationName;
        }

        public string Query { get; set; }

        public string OperationName { get; set; }

        public object Variables { get; set; }
    }
}
