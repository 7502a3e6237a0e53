/*
 * Holds one change entry (period, time series name, value expression) under snake_case JSON names,
 * with an empty constructor that Json.NET is told to use when deserializing.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    public class Change
    {
        [JsonConstructor]
        public Change() { }

        public Change(string period, string timeSeries, ValueExpression valueExpression)
        {
            Period = period;
            TimeSeries = timeSeries;
            ValueExpression = valueExpression;
        }

        [JsonProperty("period")]
        public string Period { get; set; }

        [JsonProperty("time_series")]
        public string TimeSeries { get; set; }

        [JsonProperty("value_expression")]
        public ValueExpression ValueExpression { get; set; }
    }
}
