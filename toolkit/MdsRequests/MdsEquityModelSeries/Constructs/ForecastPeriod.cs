using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// A time series forecast period
    /// </summary>
    public class ForecastPeriod : BaseEquityModelClass<ForecastPeriod>
    {
        private string periodName;
        private EquityModelSeries equityModelSelf;
        private string periodDurationType;
        private DateTimeOffset startDate;
        private DateTimeOffset endDate;

        /// <summary>
        /// Gets or sets the equity model equityModel the forecast period belongs to
        /// </summary>
        [JsonProperty("equity_model")]
        public EquityModelSeries EquityModelSelf
        {
            // Typed as EquityModelSeries although the JSON key is "equity_model".
            get { return (EquityModelSeries)this.SafeReturn("equityModelSelf", false); }
            set { equityModelSelf = value; }
        }

        /// <summary>
        /// Gets or sets the name of the forecast period
        /// </summary>
        [JsonProperty("name")]
        public string PeriodName
        {
            // The key is "periodName", the field name, while the JSON name is "name".
            get { return (string)this.SafeReturn("periodName", false); }
            set { periodName = value; }
        }

        /// <summary>
        /// Gets or sets the duration type of the forecast period
        /// EG annual / quarter / calculated
        /// </summary>
        [JsonProperty("period_duration_type")]
        public string PeriodDurationType
        {
            get { return (string)this.SafeReturn("periodDurationType", false); }
            set { periodDurationType = value; }
        }



        /// <summary>
        /// Gets or sets the start date of the period
        /// </summary>
        [JsonProperty("start_date")]
        public DateTimeOffset StartDate
        {
            // Casting to the non-nullable DateTimeOffset unboxes, so a null from SafeReturn throws
            // a NullReferenceException here instead of returning a default.
            get { return (DateTimeOffset)this.SafeReturn("startDate", false); }
            set { startDate = value; }
        }

        /// <summary>
        /// Gets or sets the end date of the period
        /// </summary>
        [JsonProperty("end_date")]
        public DateTimeOffset EndDate
        {
            // Same unboxing rule as StartDate, so a null throws.
            get { return (DateTimeOffset)this.SafeReturn("endDate", false); }
            set { endDate = value; }
        }
    }
}
