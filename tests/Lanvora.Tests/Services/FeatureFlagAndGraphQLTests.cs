using System;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json.Linq;
using Serilog;
using ToolkitUtilities.FeatureFlags;
using Xunit;

namespace Lanvora.Tests.Services
{
    public class FeatureFlagAndGraphQLTests
    {
        [Fact]
        public async Task FeatureFlagClientAnswersFromTheServedFlagAndFalseOnAServerError()
        {
            using (var server = new LocalServer(r => r.PathAndQuery.EndsWith("/tk_enable_data_bridge")
                ? Tuple.Create(200, "{\"key\":\"tk_enable_data_bridge\",\"value\":true}")
                : Tuple.Create(500, "Internal Server Error")))
            {
                ToolkitUtilities.Properties.Resources.toolkit_server_url_base = server.BaseUrl;
                var logger = new LoggerConfiguration().CreateLogger();

                var enabled = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridge, logger, "jwt-7");
                var failed = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridgeHighlights, logger, "jwt-7");

                Assert.True(enabled.BoolValue);
                Assert.Equal("tk_enable_data_bridge", enabled.Key);
                Assert.False(failed.BoolValue);
                var first = server.Requests.First();
                Assert.Equal("/flags/toolkit/tk_enable_data_bridge", first.PathAndQuery);
                Assert.Equal("Bearer jwt-7", first.Authorization);
            }
        }

        private class Series
        {
            public string Name { get; set; }
        }

        private class Query
        {
            public Series ModelSeries { get; set; }
        }

        [Fact]
        public async Task GraphQLClientPostsTheQueryAndReadsDataAndErrors()
        {
            using (var server = new LocalServer(r => Tuple.Create(200,
                "{\"data\":{\"modelSeries\":{\"name\":\"Apple\"}},\"errors\":[{\"message\":\"expired\",\"extensions\":{\"code\":\"UNAUTHENTICATED\"}}]}")))
            using (var client = new GraphQLHttpClient(server.BaseUrl + "graphql", new NewtonsoftJsonSerializer()))
            {
                var response = await client.SendQueryAsync<Query>(new GraphQLRequest("query($id: ID!) { modelSeries(id: $id) { name } }", new { Id = "AAPL01" }));

                Assert.Equal("Apple", response.Data.ModelSeries.Name);
                Assert.Equal("expired", response.Errors.Single().Message);
                Assert.True(response.Errors[0].Extensions.ContainsValue("UNAUTHENTICATED"));
                var posted = JObject.Parse(server.Requests.Single().Body);
                Assert.Equal("POST", server.Requests.Single().Method);
                Assert.Equal("AAPL01", (string)posted["variables"]["id"]);
                Assert.StartsWith("query($id: ID!)", (string)posted["query"]);
            }
        }
    }
}
