/*
 * Top-level envelope that GetFxData deserializes; the payload sits under results.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{

    public class FxResponseRoot
    {
        [JsonProperty("results")] public FxRateInfo Results { get; set; }
    }

}
