using System;
using System.Collections.Generic;
using System.Resources;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a scenario instance
    /// </summary>
    public class ScenarioInstance : BaseEquityModelClass<ScenarioInstance>
    {
        private string name;
        private EquityModel equityModel;
        private List<Change> changes;
        private double price;
        private Unit priceCurrency;
        private DateTime createdAt;
        private Uri timeSeriesSetUri;
        private Uri forecastPeriodsUri;
        private MdsRootListResultObject<TimeSeries> timeSeriesSet;
        private MdsRootListResultObject<ForecastPeriod> forecastPeriods;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get { return (string) this.SafeReturn("name", false); }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the equity model which this scenario instance is derived from
        /// </summary>
        [JsonProperty("equity_model")]
        public EquityModel EquityModel
        {
            get { return (EquityModel)this.SafeReturn("equityModel", false); }
            set { equityModel = value; }
        }

        /// <summary>
        /// Gets or sets the changes
        /// </summary>
        [JsonProperty("changes")]
        public List<Change> Changes
        {
            // The key "changes" matches the field name. The list is returned as held, not copied.
            get { return (List<Change>)this.SafeReturn("changes", false); }
            set { changes = value; }
        }

        /// <summary>
        /// Gets or sets the price in the unit currently specified
        /// EG Australian dollars (AUD)
        /// </summary>
        [JsonProperty("price")]
        public double Price
        {
            // The price is expressed in PriceCurrency. Unboxing to double throws on null.
            get { return (double) this.SafeReturn("price", false); }
            set { this.price = value; }
        }

        /// <summary>
        /// Gets or sets the unit object for the currency of the stock
        /// </summary>
        [JsonProperty("price_currency")]
        public Unit PriceCurrency
        {
            get { return (Unit) this.SafeReturn("priceCurrency", false); }
            set { priceCurrency = value; }
        }

        /// <summary>
        /// Gets or sets the timestamp of when the scenario was created
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            // Unboxing to DateTime throws a NullReferenceException on null.
            get { return (DateTime) this.SafeReturn("createdAt", false); }
            set { createdAt = value; }
        }

        /// <summary>
        /// Gets or sets the URI where all time series set can be accessed
        /// </summary>
        [JsonProperty("time_series_set")]
        public Uri TimeSeriesSetUri
        {
            get { return (Uri)this.SafeReturn("timeSeriesSetUri", false); }
            set { timeSeriesSetUri = value; }
        }

        /// <summary>
        /// Gets all time series in the time series set
        /// </summary>
        public MdsRootListResultObject<TimeSeries> TimeSeriesSet
        {
            // Each read goes through GetFromUriAndReturn with the "timeSeriesSet" key, so there is
            // no Lazy caching as in EquityModelSeries.
            get { return this.GetFromUriAndReturn<MdsRootListResultObject<TimeSeries>, TimeSeries>("timeSeriesSet"); }
            set { timeSeriesSet = value; }
        }


        /// <summary>
        /// Gets or sets the URI where all forecast periods can be accessed
        /// </summary>
        [JsonProperty("forecast_periods")]
        public Uri ForecastPeriodsUri
        {
            get { return (Uri)this.SafeReturn("forecastPeriodsUri", false); }
            set { forecastPeriodsUri = value; }
        }

        /// <summary>
        /// Gets all forecast periods
        /// </summary>
        public MdsRootListResultObject<ForecastPeriod> ForecastPeriods
        {
            // Uses the single-type-argument overload of GetFromUriAndReturn, unlike TimeSeriesSet,
            // with the "forecastPeriods" key.
            get { return this.GetFromUriAndReturn<ForecastPeriod>("forecastPeriods"); }
            set { forecastPeriods = value; }
        }
    }
}
