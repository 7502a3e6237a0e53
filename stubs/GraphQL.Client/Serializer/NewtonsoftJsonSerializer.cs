// Replacement of GraphQL.Client.Serializer.Newtonsoft.NewtonsoftJsonSerializer (not served here), over Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using GraphQL.Client.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLJsonSerializer
    {
        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver { NamingStrategy = { ProcessDictionaryKeys = false } },
            NullValueHandling = NullValueHandling.Ignore,
        };

        public string SerializeToString(GraphQLRequest request)
        {
            return JsonConvert.SerializeObject(request, RequestSettings);
        }

        public GraphQLResponse<TResponse> DeserializeResponse<TResponse>(string json)
        {
            var root = JObject.Parse(json);
            var data = root["data"];
            return new GraphQLResponse<TResponse>
            {
                Data = data == null || data.Type == JTokenType.Null ? default : data.ToObject<TResponse>(),
                Errors = (root["errors"] as JArray)?.Select(ToError).ToArray(),
                Extensions = ToMap(root["extensions"] as JObject),
            };
        }

        private static GraphQLError ToError(JToken error)
        {
            return new GraphQLError
            {
                Message = (string)error["message"],
                Path = (error["path"] as JArray)?.Select(p => ((JValue)p).Value).ToArray(),
                Extensions = ToMap(error["extensions"] as JObject),
            };
        }

        private static Map ToMap(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            var map = new Map();
            foreach (KeyValuePair<string, JToken> property in json)
            {
                // Nested objects and arrays are kept as compact JSON strings here, while the
                // library's own serializer turns them into nested maps and lists.
                map[property.Key] = property.Value is JValue value ? value.Value : property.Value.ToString(Formatting.None);
            }

            return map;
        }
    }
}
