using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{
    /// <summary>
    /// MDS returns the props in lower case.
    /// </summary>
    /// <remarks>
    /// Ex: /foreign-exchange/
    /// </remarks>
    public class FxRateInfo
    {
        [JsonProperty("copyright")]
        public string Copyright { get; set; }

        [JsonProperty("symbolcount")]
        public int SymbolCount { get; set; }

        /// <summary>
        /// Null if the response has no history key; check it before iterating.
        /// </summary>
        [JsonProperty("history")]
        public List<FxHistory> History { get; set; }
    }
}
