using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a time series instance
    /// </summary>
    public class ScenarioTimeSeriesInstance : BaseEquityModelClass<ScenarioTimeSeriesInstance>
    {
        /// <summary>
        /// Gets or sets the scenario the time series belongs to
        /// </summary>
        [JsonProperty("scenario")]
        public ScenarioResult Scenario { get; set; }

        /// <summary>
        /// Gets or sets the list of names
        /// </summary>
        [JsonProperty("names")]
        public List<string> Names { get; set; }

        /// <summary>
        /// Gets or sets the time series description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the unit of the time series the data point belongs to
        /// </summary>
        [JsonProperty("unit")]
        public Unit Unit { get; set; }

        /// <summary>
        /// Gets or sets the URI where forecast data points can be accessed.
        /// </summary>
        [JsonProperty("forecast_data_points")]
        public Uri ForecastDataPoints { get; set; }

    }
}
