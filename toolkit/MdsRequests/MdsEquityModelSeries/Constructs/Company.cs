/*
 * Company data that loads itself lazily from the API. Each JSON-mapped property reads its private
 * field through SafeReturn. As a result, the first null read fetches the company's Self URL once
 * and fills every JSON property together. The equity model series set is not part of that JSON; on
 * first access it is fetched, across all pages, from the URL in EquityModelSeriesSetUri.
 */
using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    public class Company : BaseEquityModelClass<Company>
    {
        /// <summary>
        /// Field names must equal the strings passed to SafeReturn exactly, since they are found by
        /// case-sensitive reflection.
        /// </summary>
        private string companyId;
        private string companyName;
        private Tickers tickersSelf;
        private Sector sector;
        private string countryCode;
        private Uri equityModelSeriesSetUri;
        private MdsRootListResultObject<EquityModelSeries> equityModelSeriesSet;

        [JsonProperty("company_id")]
        public string CompanyId
        {
            get
            {
                return (string)SafeReturn("companyId");
            }
            set
            {
                companyId = value;
            }
        }

        [JsonProperty("name")]
        public string CompanyName 
        { 
            get 
            {
                return (string)SafeReturn("companyName"); 
            } 
            set 
            { 
                companyName = value;
            } 
        }

        [JsonProperty("tickers")]
        public Tickers TickersSelf 
        {
            get 
            { 
                return (Tickers)SafeReturn("tickersSelf"); 
            } 
            set
            { 
                tickersSelf = value;
            } 
        }

        [JsonProperty("sector")]
        public Sector Sector 
        { 
            get 
            { 
                return (Sector)SafeReturn("sector"); 
            } 
            set 
            { 
                sector = value;
            } 
        }

        [JsonProperty("country_code")]
        public string CountryCode 
        { 
            get 
            { 
                return (string)SafeReturn("countryCode"); 
            } 
            set 
            { 
                countryCode = value;
            } 
        }

        [JsonProperty("equity_model_series_set")]
        public Uri EquityModelSeriesSetUri 
        { 
            get 
            { 
                return (Uri)SafeReturn("equityModelSeriesSetUri"); 
            } 
            set 
            { 
                equityModelSeriesSetUri = value;
            } 
        }

        /// <summary>
        /// The key "equityModelSeriesSet" finds its URL in EquityModelSeriesSetUri (name plus
        /// "Uri", ignoring case) and the result is stored back through this setter. Having no
        /// JsonProperty, it is skipped when copying from responses and nulled by Refresh.
        /// </summary>
        public MdsRootListResultObject<EquityModelSeries> EquityModelSeriesSet
        {
            get
            {
                return (MdsRootListResultObject<EquityModelSeries>)GetFromUriAndReturn<MdsRootListResultObject<EquityModelSeries>, EquityModelSeries>("equityModelSeriesSet");
            }
            set
            {
                equityModelSeriesSet = value;
            }
        }
    }
}
