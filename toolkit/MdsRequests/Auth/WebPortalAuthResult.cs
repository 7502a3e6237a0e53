/*
 * Shape of the JSON embedded in the page that HtmlExtractor reads: a status string, a token and
 * lists of error messages keyed by name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MdsRequests.Auth
{
    public class WebPortalAuthResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("errors")]
        public Dictionary<string, List<string>> Errors { get; set; }
        
    }
}
