using System;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using ToolkitUtilities.FeatureFlags;
using Xunit;

namespace Lanvora.Tests.Services
{
    [Collection("FeatureFlags")]
    public class FeatureFlagClientTests
    {
        [Fact]
        public async Task FeatureFlagClientAnswersFromTheServedFlagAndFalseOnAServerError()
        {
            using (var server = new LocalServer(r => r.PathAndQuery.EndsWith("/tk_enable_data_bridge")
                ? Tuple.Create(200, "{\"key\":\"tk_enable_data_bridge\",\"value\":true}")
                : Tuple.Create(500, "Internal Server Error")))
            {
                ToolkitUtilities.Properties.Resources.toolkit_server_url_base = server.BaseUrl;
                // the client reads its address once, when first used: point it here whichever test used it first
                typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, server.BaseUrl + "flags/toolkit");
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
    }
}
