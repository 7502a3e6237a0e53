/*
 * Newtonsoft.Json target for one equity model. Its snake_case JSON keys map onto properties, and
 * the nested objects are read into SeriesCsin, ModelVersionInfo and PeriodInfo.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ToolkitUtilities.MDS
{
    [ExcludeFromCodeCoverage]
    public class EquityModelInfo
    {
        /// <summary>
        /// The JSON key equity_model_series is read into a property of type SeriesCsin.
        /// </summary>
        [JsonProperty("equity_model_series")]
        public SeriesCsin SeriesCsin { get; set; }

        [JsonProperty("model_version")]
        public ModelVersionInfo ModelVersion { get; set; }

        [JsonProperty("most_recent_period")]
        public PeriodInfo MostRecentPeriod { get; set; }

        [JsonProperty("reporting_frequency")]
        public string ReportingFrequency { get; set; }
    }
}
