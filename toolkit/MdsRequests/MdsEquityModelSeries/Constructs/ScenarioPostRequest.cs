using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a scenario post request
    /// </summary>
    public class ScenarioPostRequest
    {
        /// <summary>
        /// Title of the scenario to be constructed
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Price the scenario is priced at
        /// </summary>
        [JsonProperty("price")]
        public string Price { get; set; }

        /// <summary>
        /// List of statements with commands to apply to an equity model series
        /// EG add_metric_label, multiple_time_series_by_metric
        /// </summary>
        [JsonProperty("changes")]
        public List<Change> Changes { get; set; }
    }
}
