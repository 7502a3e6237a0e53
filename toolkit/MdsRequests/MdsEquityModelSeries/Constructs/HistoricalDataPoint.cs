using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// A historical data point which belongs to a historical period and time series,
    /// it represents a single value for a singular time series over a period in time
    /// </summary>
    public class HistoricalDataPoint : BaseEquityModelClass<HistoricalDataPoint>
    {
        private string value;
        private HistoricalPeriod periodSelf;
        private string comment;
        private TimeSeries timeSeriesSelf;

        /// <summary>
        /// Gets or sets the value of the data point
        /// </summary>
        [JsonProperty("value")]
        public string Value
        {
            // Held as a string, so any number parsing is left to the caller.
            get { return (string)this.SafeReturn("value", false); }
            set { this.value = value; }
        }

        /// <summary>
        /// Gets or sets the period this data point refers to
        /// </summary>
        [JsonProperty("period")]
        public HistoricalPeriod PeriodSelf
        {
            // The key is "periodSelf", the field name, not the JSON "period".
            get { return (HistoricalPeriod)this.SafeReturn("periodSelf", false); }
            set { periodSelf = value; }
        }


        /// <summary>
        /// Gets or sets the comment
        /// </summary>
        [JsonProperty("comment")]
        public string Comment
        {
            // The key matches the comment field name.
            get { return (string)this.SafeReturn("comment", false); }
            set { comment = value; }
        }

        /// <summary>
        /// Gets or sets the time series object this datapoint belongs to
        /// </summary>
        [JsonProperty("time_series")]
        public TimeSeries TimeSeriesSelf
        {
            // The key is "timeSeriesSelf", not the JSON "time_series".
            get { return (TimeSeries)this.SafeReturn("timeSeriesSelf", false); }
            set { timeSeriesSelf = value; }
        }
    }
}
