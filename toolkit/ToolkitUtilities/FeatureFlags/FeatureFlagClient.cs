/*
 * Reads feature flags from the toolkit server with HTTP GET and deserializes the JSON body with
 * Json.NET. Both methods create a new HttpClient per call. They log any exception at Information
 * level and swallow it. On failure they return a fallback: an empty Flag for one key, and null for
 * the full list.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.Properties;
using System.Net.Http;
using System.Collections.Generic;

namespace ToolkitUtilities.FeatureFlags
{
    public class FeatureFlagClient
    {
        static readonly string FeatureFlagEndpoint = Resources.toolkit_server_url_base + "flags/toolkit";

        public static async Task<Flag> IsEnabled(string featureFlagKey, ILogger logger, string jwt)
        {
            string request = $"{FeatureFlagEndpoint}/{featureFlagKey}";

            try
            {
                var client = new HttpClient();
                // Only the single-flag lookup sends the JWT as a bearer token; GetAllFlags sends
                // no Authorization header.
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + jwt);
                var message = new HttpRequestMessage();
                message.Headers.Add("content", "application/json");
                message.RequestUri = new Uri(request);
                message.Method = HttpMethod.Get;
                var response = await client.SendAsync(message);
                return JsonConvert.DeserializeObject<Flag>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                logger.Information($"Exception occured while reading Feature Flag {featureFlagKey}", ex);
            }

            // The fallback Flag has a null Value, so its BoolValue reads false.
            return new Flag();
        }

        public static async Task<IList<Flag>> GetAllFlags(string userKey, string userName, ILogger logger)
        {
            // User key and name become path segments exactly as given, e.g. keys u1 and n1 give
            // flags/toolkit/u1/n1.
            var request = $"{FeatureFlagEndpoint}/{userKey}/{userName}";

            try
            {
                var client = new HttpClient();
                var message = new HttpRequestMessage();
                message.Headers.Add("content", "application/json");
                message.RequestUri = new Uri(request);
                message.Method = HttpMethod.Get;
                var response = await client.SendAsync(message);
                return JsonConvert.DeserializeObject<List<Flag>>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                logger.Information("Exception occured while reading Feature Flags", ex);
            }

            // Callers must handle a null list here.
            return null;
        }
    }
}
