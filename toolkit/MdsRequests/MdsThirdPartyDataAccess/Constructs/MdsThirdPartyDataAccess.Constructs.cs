/*
 * Deserialisation target for the presigned-url reply, mapping the consensus and market fields to
 * two URL strings.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsThirdPartyDataAccess.Constructs
{
    public class MdsThirdPartyDataRootResponse
    {
        [JsonProperty(PropertyName = "consensus")]
        public string ConsensusUrl { get; set; }

        [JsonProperty(PropertyName = "market")]
        public string MarketUrl { get; set; }
    }
}
