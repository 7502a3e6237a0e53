using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a ticker
    /// </summary>
    public class Tickers
    {
        /// <summary>
        /// Gets or sets the CapIQ ticker
        /// </summary>
        [JsonProperty("CapIQ")]
        public string CapIq { get; set; }

        /// <summary>
        /// Gets or sets the FactSet ticker
        /// </summary>
        [JsonProperty("FactSet")]
        public string FactSet { get; set; }

        /// <summary>
        /// Gets or sets the Thomson ticker
        /// </summary>
        [JsonProperty("Thomson")]
        public string Thomson { get; set; }

        /// <summary>
        /// Gets or sets the Bloomberg ticker
        /// </summary>
        [JsonProperty("Bloomberg")]
        public string Bloomberg { get; set; }
    }
}
