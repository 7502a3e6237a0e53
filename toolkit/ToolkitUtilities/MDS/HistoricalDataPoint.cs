/*
 * Newtonsoft.Json target for one historical value, which is kept as a string, together with its
 * period and time series.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ToolkitUtilities.MDS
{
    [ExcludeFromCodeCoverage]
    public class HistoricalDataPoint
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("period")]
        public PeriodInfo Period { get; set; }

        [JsonProperty("time_series")]
        public TimeSeries TimeSeries { get; set; }
    }
}
