/*
 * Model for a model-version lookup reply. The name, csin, period and revision fields land in
 * differently named properties; for example, name becomes FullVersionString.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsUnits
{
    public class VersionStringLookupsResult
    {
        [JsonProperty("name")]
        public string FullVersionString { get; set; }

        [JsonProperty("csin")]
        public string Csin { get; set; }

        [JsonProperty("period")]
        public string MrqPeriod { get; set; }

        [JsonProperty("revision")]
        public string VersionNumberString { get; set; }
    }
}
