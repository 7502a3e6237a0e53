/*
 * Checks FeatureFlagClient.IsEnabled against flags.json and the per-user overrides in users.json.
 * A flag that is on in the file is on, and a user's own false overrides it for that user only. A
 * key absent from the file comes back off.
 */
using System.Threading.Tasks;
using Serilog;
using ToolkitUtilities.FeatureFlags;
using Xunit;

namespace Lanvora.Tests.Services
{
    [Collection("Aspose")]
    public class FeatureFlagClientTests
    {
        [Fact]
        public async Task FlagsComeFromTheFlagsFileWithTheUsersOwnOverridingAndAreOffWhenUnknown()
        {
            using (var services = new ServicesData())
            {
                services.Write("flags.json", "{\"tk_enable_data_bridge\": true, \"tk_enable_data_bridge_highlights\": true}");
                // Both flags are on in flags.json; this entry turns the highlights flag off only
                // for the address it is keyed by.
                services.Write("users.json", "{\"a@b.example\": {\"flags\": {\"tk_enable_data_bridge_highlights\": false}}}");
                ToolkitUtilities.Properties.Resources.toolkit_server_url_base = services.BaseUrl;
                // the client reads its address once, when first used: point it here whichever test used it first
                typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, services.BaseUrl + "flags/toolkit");
                var logger = new LoggerConfiguration().CreateLogger();
                var jwt = ServicesData.Jwt("a@b.example");

                var enabled = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridge, logger, jwt);

                Assert.True(enabled.BoolValue);
                // The result carries the flag's key string as well as its value.
                Assert.Equal("tk_enable_data_bridge", enabled.Key);
                Assert.False((await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridgeHighlights, logger, jwt)).BoolValue);
                // A JWT for another user has no override, so the file's value, true, applies.
                Assert.True((await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridgeHighlights, logger, ServicesData.Jwt("c@d.example"))).BoolValue);
                // EnablePreserveRowGrouping is not in flags.json, so it reads as off.
                Assert.False((await FeatureFlagClient.IsEnabled(FeatureKeys.EnablePreserveRowGrouping, logger, jwt)).BoolValue);
            }
        }
    }
}
