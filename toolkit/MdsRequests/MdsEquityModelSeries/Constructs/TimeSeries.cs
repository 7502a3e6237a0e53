using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a time series
    /// </summary>
    public class TimeSeries : BaseEquityModelClass<TimeSeries>
    {
        private List<string> names;
        private string description;
        private EquityModel equityModelSelf;
        private Unit unitSelf;
        private Uri historicalDataPointsUri;
        private Uri forecastDataPointsUri;
        private MdsRootListResultObject<HistoricalDataPoint> historicalDataPoints;
        private MdsRootListResultObject<ForecastDataPoint> forecastDataPoints;

        /// <summary>
        /// Gets or sets the list of names
        /// </summary>
        [JsonProperty("names")]
        public List<string> Names
        {
            // The list is returned as held, so changes to it are seen through this property.
            get { return (List<string>)this.SafeReturn("names", false); }
            set { names = value; }
        }

        /// <summary>
        /// Gets or sets the time series description
        /// </summary>
        [JsonProperty("description")]
        public string Description
        {
            get { return (string)this.SafeReturn("description", false); }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the equity model the time series belongs to
        /// </summary>
        [JsonProperty("equity_model")]
        public EquityModel EquityModelSelf
        {
            // The key is "equityModelSelf", while the JSON name is "equity_model".
            get { return (EquityModel)this.SafeReturn("equityModelSelf", false); }
            set { equityModelSelf = value; }
        }


        /// <summary>
        /// Gets or sets the unit of the time series the data point belongs to
        /// </summary>
        [JsonProperty("unit")]
        public Unit UnitSelf
        {
            // The key is "unitSelf" although the JSON name is "unit".
            get { return (Unit)this.SafeReturn("unitSelf", false); }
            set { unitSelf = value; }
        }

        /// <summary>
        /// Gets or sets the historical data points
        /// </summary>
        [JsonProperty("historical_data_points")]
        public Uri HistoricalDataPointsUri
            {
            // Despite its summary this holds only the URI, and HistoricalDataPoints supplies the
            // list itself.
            get { return (Uri)this.SafeReturn("historicalDataPointsUri", false); }
            set { historicalDataPointsUri = value; }
        }

        /// <summary>
        /// Gets all historical data points for the time series
        /// </summary>
        public MdsRootListResultObject<HistoricalDataPoint> HistoricalDataPoints
        {
            // Read through GetFromUriAndReturn with the "historicalDataPoints" key on each access,
            // with no Lazy caching.
            get { return this.GetFromUriAndReturn<MdsRootListResultObject<HistoricalDataPoint>, HistoricalDataPoint>("historicalDataPoints"); }
            set { historicalDataPoints = value; }
        }

        /// <summary>
        /// Gets or sets the URI where forecast data points can be accessed.
        /// </summary>
        [JsonProperty("forecast_data_points")]
        public Uri ForecastDataPointsUri
        {
            // The key is "forecastDataPointsUri", the field name.
            get { return (Uri)this.SafeReturn("forecastDataPointsUri", false); }
            set { forecastDataPointsUri = value; }
        }

        /// <summary>
        /// Gets the forecast data points for the time series
        /// </summary>
        public MdsRootListResultObject<ForecastDataPoint> ForecastDataPoints
        {
            // Read through GetFromUriAndReturn with the "forecastDataPoints" key on each access.
            get { return this.GetFromUriAndReturn<MdsRootListResultObject<ForecastDataPoint>, ForecastDataPoint>("forecastDataPoints"); }
            set { forecastDataPoints = value; }
        }
    }
}
