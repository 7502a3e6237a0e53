// Replacement of GraphQL.Map (GraphQL.Client package, not served here): a JSON object of plain values.
using System.Collections.Generic;

namespace GraphQL
{
    public class Map : Dictionary<string, object>
    {
    }
}
