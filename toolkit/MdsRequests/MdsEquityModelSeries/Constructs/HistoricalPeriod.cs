using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a historical period
    /// </summary>
    public class HistoricalPeriod : BaseEquityModelClass<HistoricalPeriod>
    {
        private string periodName;
        private EquityModelSeries equityModelSelf;
        private string periodDurationType;
        private DateTimeOffset startDate;
        private DateTimeOffset endDate;
        private string fiscalPeriodVariant;
        private bool isRestated;

        /// <summary>
        /// Gets or sets the name of the period
        /// </summary>
        [JsonProperty("name")]
        public string PeriodName
        {
            // The key is "periodName" although the JSON name is "name".
            get { return (string)this.SafeReturn("periodName", false); }
            set { periodName = value; }
        }

        /// <summary>
        /// Gets or sets the equity model the period belongs to
        /// </summary>
        [JsonProperty("equity_model")]
        public EquityModelSeries EquityModelSelf
        {
            get { return (EquityModelSeries)this.SafeReturn("equityModelSelf", false); }
            set { equityModelSelf = value; }
        }


        /// <summary>
        /// Gets or sets the period duration type of the data point
        /// EG Annual / Quarter / Calculated etc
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
            // Unboxing to DateTimeOffset means a null result throws a NullReferenceException.
            get { return (DateTimeOffset)this.SafeReturn("startDate", false); }
            set { startDate = value; }
        }

        /// <summary>
        /// Gets or sets the end date of the period
        /// </summary>
        [JsonProperty("end_date")]
        public DateTimeOffset EndDate
        {
            // Same unboxing rule as StartDate.
            get { return (DateTimeOffset)this.SafeReturn("endDate", false); }
            set { endDate = value; }
        }

        /// <summary>
        /// Gets or sets the fiscal period variant the period belongs to
        /// </summary>
        [JsonProperty("fiscal_period_variant")]
        public string FiscalPeriodVariant
        {
            get { return (string)this.SafeReturn("fiscalPeriodVariant", false); }
            set { fiscalPeriodVariant = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the period has restated data points
        /// </summary>
        [JsonProperty("has_restated_data_points")]
        public bool IsRestated
        {
            // Maps JSON "has_restated_data_points". Unboxing to bool throws on null rather than
            // giving false.
            get { return (bool)this.SafeReturn("isRestated", false); }
            set { isRestated = value; }
        }
    }
}
