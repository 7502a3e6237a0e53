/*
 * JSON model pairing a time series name with its default unit-string lookup, reusing
 * UnitStringLookupsResult, plus the record's self URL.
 */
using MdsRequests.MdsUnits;
using Newtonsoft.Json;

namespace MdsRequests.MdsTimeSeriesDefaultUnitStrings.Constructs
{
    public class TimeSeriesDefaultUnitString
    {
        [JsonProperty("time_series_name")]
        public string TimeSeriesName { get; set; }

        [JsonProperty("default_unit_string_lookup")]
        public UnitStringLookupsResult DefaultUnitString { get; set; }

        [JsonProperty("self")]
        public string SelfUrl { get; set; }
    }
}
