using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a time series forecast data point
    /// </summary>
    public class ForecastDataPoint : BaseEquityModelClass<ForecastDataPoint>
    {
        private TimeSeries timeSeriesSelf;
        private ForecastPeriod periodSelf;
        private string value;

        /// <summary>
        /// Gets or sets the time series the forecast datapoint belongs to
        /// </summary>
        [JsonProperty("time_series")]
        public TimeSeries TimeSeriesSelf
        {
            // Keys follow the private field names ("timeSeriesSelf"), not the JSON names.
            get { return (TimeSeries)this.SafeReturn("timeSeriesSelf", false); }
            set { timeSeriesSelf = value; }
        }

        /// <summary>
        /// Gets or sets the period the forecast datapoint belongs to
        /// </summary>
        [JsonProperty("period")]
        public ForecastPeriod PeriodSelf
        {
            get { return (ForecastPeriod)this.SafeReturn("periodSelf", false); }
            set { periodSelf = value; }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        [JsonProperty("value")]
        public string Value
        {
            // The value is kept as the string received, so numeric use needs parsing by the
            // caller.
            get { return (string)this.SafeReturn("value", false); }
            set { this.value = value; }
        }
    }
}
