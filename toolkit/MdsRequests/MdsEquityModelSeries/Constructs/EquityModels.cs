/*
 * Equity model data that loads itself lazily and can post new scenarios. Scalar and reference
 * properties read their private fields through SafeReturn, so the first null read fetches the
 * model's Self URL once. The five collection properties instead fetch, across all pages, the URL
 * held in the matching "...Uri" property. CreateAScenario posts JSON to the scenarios URL with up
 * to three attempts. IsSuccessful judges each response and sleeps before the next attempt after a
 * 429 with Retry-After or a 500, using RetryAfter to turn the header into milliseconds.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using MdsRequests.Auth.App;
using System.Threading;
using System.Linq;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    public class EquityModel : BaseEquityModelClass<EquityModel>
    {
        /// <summary>
        /// Header name compared exactly, case included, when looking for a server-requested delay.
        /// </summary>
        private const string RetryAfterHeader = "Retry-After";
        private EquityModelSeries equityModelSeriesSelf;
        private ModelVersion modelVersionSelf;
        private HistoricalPeriod mostRecentPeriod;
        private Unit tradingCurrency;
        private string reportingFrequency;
        private string earningsUpdateType;
        /// <summary>
        /// A value type, so SafeReturn never sees it as null and PublishedAt alone never starts a
        /// fetch.
        /// </summary>
        private DateTimeOffset publishedAt;
        /// <summary>
        /// Pause used after a 500 and when Retry-After cannot be parsed as whole seconds.
        /// </summary>
        private const int DefaultWaitTimeInMilliseconds = 1000;
        private Uri timeSeriesSetUri;
        private Uri historicalPeriodsUri;
        private Uri forecastPeriodsUri;
        private Uri scenariosUri;
        private Uri historicalDataPointsUri;
        /// <summary>
        /// Collection caches filled on first access from the matching Uri fields above; the names
        /// must stay in the "xSet"/"xSetUri" pairing that GetUriProperty relies on.
        /// </summary>
        private MdsRootListResultObject<TimeSeries> timeSeriesSet;
        private MdsRootListResultObject<HistoricalPeriod> historicalPeriods;
        private MdsRootListResultObject<ForecastPeriod> forecastPeriods;
        private MdsRootListResultObject<ScenarioInstance> scenarios;
        private MdsRootListResultObject<HistoricalDataPoint> historicalDataPoints;

        [JsonProperty("equity_model_series")]
        public EquityModelSeries EquityModelSeriesSelf 
        { 
            get 
            { 
                return (EquityModelSeries)SafeReturn("equityModelSeriesSelf"); 
            } 
            set 
            { 
                equityModelSeriesSelf = value; 
            } 
        }

        [JsonProperty("model_version")]
        public ModelVersion ModelVersionSelf 
        { 
            get 
            { 
                return (ModelVersion)SafeReturn("modelVersionSelf"); 
            } 
            set 
            {
                modelVersionSelf = value;
            } 
        }

        [JsonProperty("most_recent_period")]
        public HistoricalPeriod MostRecentPeriod 
        { 
            get 
            { 
                return (HistoricalPeriod)SafeReturn("mostRecentPeriod"); 
            } 
            set 
            { 
                mostRecentPeriod = value;
            } 
        }

        [JsonProperty("trading_currency")]
        public Unit TradingCurrency 
        { 
            get 
            { 
                return (Unit)SafeReturn("tradingCurrency"); 
            } 
            set 
            { 
                tradingCurrency = value;
            } 
        }

        [JsonProperty("reporting_frequency")]
        public string ReportingFrequency 
        { 
            get 
            { 
                return (string)SafeReturn("reportingFrequency"); 
            } 
            set 
            { 
                reportingFrequency = value;
            } 
        }

        [JsonProperty("earnings_update_type")]
        public string EarningsUpdateType 
        { 
            get 
            { 
                return (string)SafeReturn("earningsUpdateType"); 
            } 
            set 
            { 
                earningsUpdateType = value;
            } 
        }

        /// <summary>
        /// Returns the field's current value, even the default, without fetching, because the boxed
        /// struct is never null.
        /// </summary>
        [JsonProperty("published_at")]
        public DateTimeOffset PublishedAt 
        { 
            get 
            { 
                return (DateTimeOffset)SafeReturn("publishedAt"); 
            } 
            set 
            { 
                publishedAt = value;
            } 
        }

        /// <summary>
        /// Holds the link from the JSON; TimeSeriesSet reads it through GetUriProperty, which can
        /// make this getter fetch Self first.
        /// </summary>
        [JsonProperty("time_series_set")]
        public Uri TimeSeriesSetUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("timeSeriesSetUri"); 
            } 
            set 
            { 
                timeSeriesSetUri = value;
            } 
        }

        [JsonProperty("historical_periods")]
        public Uri HistoricalPeriodsUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("historicalPeriodsUri"); 
            } 
            set 
            { 
                historicalPeriodsUri = value;
            } 
        }

        [JsonProperty("forecast_periods")]
        public Uri ForecastPeriodsUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("forecastPeriodsUri"); 
            } 
            set 
            { 
                forecastPeriodsUri = value;
            } 
        }

        [JsonProperty("scenarios")]
        public Uri ScenariosUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("scenariosUri"); 
            } 
            set 
            { 
                scenariosUri = value;
            } 
        }

        [JsonProperty("historical_data_points")]
        public Uri HistoricalDataPointsUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("historicalDataPointsUri"); 
            } 
            set 
            { 
                historicalDataPointsUri = value;
            } 
        }

        /// <summary>
        /// No JsonProperty, so this is filled only by paging through TimeSeriesSetUri and is
        /// cleared by Refresh.
        /// </summary>
        public MdsRootListResultObject<TimeSeries> TimeSeriesSet
        {
            get
            {
                return (MdsRootListResultObject<TimeSeries>)GetFromUriAndReturn<MdsRootListResultObject<TimeSeries>, TimeSeries>("timeSeriesSet");
            }
            set
            {
                timeSeriesSet = value;
            }
        }

        public MdsRootListResultObject<HistoricalPeriod> HistoricalPeriods
        {
            get
            {
                return (MdsRootListResultObject<HistoricalPeriod>)GetFromUriAndReturn<MdsRootListResultObject<HistoricalPeriod>, HistoricalPeriod>("historicalPeriods");
            }
            set
            {
                historicalPeriods = value;
            }
        }

        public MdsRootListResultObject<ForecastPeriod> ForecastPeriods
        {
            get
            {
                return (MdsRootListResultObject<ForecastPeriod>)GetFromUriAndReturn<MdsRootListResultObject<ForecastPeriod>, ForecastPeriod>("forecastPeriods");
            }
            set
            {
                forecastPeriods = value;
            }
        }

        public MdsRootListResultObject<ScenarioInstance> Scenarios
        {
            get
            {
                return (MdsRootListResultObject<ScenarioInstance>)GetFromUriAndReturn<MdsRootListResultObject<ScenarioInstance>, ScenarioInstance>("scenarios");
            }
            set
            {
                scenarios = value;
            }
        }

        public MdsRootListResultObject<HistoricalDataPoint> HistoricalDataPoints
        {
            get
            {
                return (MdsRootListResultObject<HistoricalDataPoint>)GetFromUriAndReturn<MdsRootListResultObject<HistoricalDataPoint>, HistoricalDataPoint>("historicalDataPoints");
            }
            set
            {
                historicalDataPoints = value;
            }
        }

        /// <summary>
        /// Returns the last response seen, successful or not, so callers must check its status
        /// themselves.
        /// </summary>
        public RestSharp.IRestResponse CreateAScenario(ScenarioPostRequest scenarioPostRequest)
        {
            // Reading ScenariosUri may trigger a lazy fetch of Self before the post is built.
            var client = new RestClient(ScenariosUri.ToString());
            var request = new RestRequest(Method.POST);
            request.AddHeader("content-type", "application/json");
            // The token is taken once, so every attempt sends the same one.
            request.AddHeader("Authorization", "Bearer " + Jwt.Get());
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", JsonConvert.SerializeObject(scenarioPostRequest), ParameterType.RequestBody);

            IRestResponse response = null;

            // At most three attempts; the loop stops on the first success.
            for (int requestCount = 0; requestCount < 3; requestCount++)
            {
                response = client.Execute(request);
                
                if (IsSuccessful(response))
                {
                    break;
                }
            }

            return response;
        }

        /// <summary>
        /// Besides judging success, this blocks the thread for the wait before the next attempt, so
        /// each call can take seconds.
        /// </summary>
        private bool IsSuccessful(IRestResponse response)
        {
            if (response.IsSuccessful)
            {
                return true;
            }

            // Rate limiting is honoured only when the server names a delay; a 429 without the
            // header retries immediately.
            if (response.StatusCode == (HttpStatusCode)429 &&
                response.Headers.Any(x => x.Name == RetryAfterHeader))
            {
                Thread.Sleep(RetryAfter(response));

                return false;
            }

            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                Thread.Sleep(DefaultWaitTimeInMilliseconds);
            }

            // Other failures, such as 4xx errors other than 429, retry at once with no pause.
            return false;
        }

        /// <summary>
        /// Converts Retry-After seconds to milliseconds plus one second of margin, e.g. "30" gives
        /// 31 s, returned as 31000. Values that are not plain integers fall back to 1000.
        /// </summary>
        private int RetryAfter(IRestResponse response)
        {
            // Called only after the header's presence is checked, so Find returns a header here.
            var value = response.Headers.ToList().Find(x => x.Name == RetryAfterHeader).Value;

            bool successfulParsed = int.TryParse(value?.ToString(), out int seconds);
            if (successfulParsed)
            {
                TimeSpan timeout = TimeSpan.FromSeconds(seconds).Add(new TimeSpan(0, 0, 1));

                return Convert.ToInt32(timeout.TotalMilliseconds);
            }

            return DefaultWaitTimeInMilliseconds;
        }
    }
}
