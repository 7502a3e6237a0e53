using System;
using MdsRequests.MdsFxRates.Constructs;
using MdsRequests.Auth;
using Newtonsoft.Json;
using RestSharp;

namespace MdsRequests.MdsFxRates
{
    // multiple inheritance is not allowed, and several other classes inherit specific functionality from MdsRequestsBase

    public class MdsFxRates : MdsRequestsBase
    {
        readonly string url = $"{MdsBaseProps.BaseApiUrl}foreign-exchange/";

        /// <summary>
        /// This method can be used to get currencies foreign exchange rates
        /// </summary>
        /// <param name="jwt">token used for autentication</param>
        /// <param name="fromCurrency">from currency code (i.e. ISO 4217 Code)</param>
        /// <param name="toCurrency">to currency code (i.e. ISO 4217 Code)</param>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">endDate</param>
        /// <remarks>
        /// Ex: /foreign-exchange/?symbol=$CADUSD&start=2020-07-01&end=2020-07-31
        /// </remarks>
        /// <returns>General information about the currency exchange market for the given currency pair</returns>
        public MdsResponse<FxResponseRoot> GetFxData(string jwt,
            string fromCurrency,
            string toCurrency,
            DateTime startDate,
            DateTime endDate,
            int? timeout = null)
        {
            // Codes are joined without a separator, e.g. CAD and USD give CADUSD, sent as
            // symbol=$CADUSD.
            var symbol = fromCurrency + toCurrency;
            var startDateString = FormatDateTime(startDate);
            var endDateString = FormatDateTime(endDate);
            // The $ prefix is sent literally before the pair, as in the remarks example.
            var requestUrl = url + "?symbol=$" + symbol + "&start=" + startDateString + "&end=" + endDateString;
            var response = GetMdsResponse(requestUrl, jwt, null, Method.GET, null, null, timeout);
            FxResponseRoot fxData = null;
            // fxData stays null on failure or an empty body; the raw response is still returned so
            // callers can inspect the status.
            if (response.IsSuccessful && !string.IsNullOrEmpty(response.Content))
            {
                fxData =
                    JsonConvert.DeserializeObject<FxResponseRoot>(response.Content);
            }
            return new MdsResponse<FxResponseRoot>(response, fxData);
        }

        private string FormatDateTime(DateTime date)
        {
            // Only the date part is sent, e.g. 2020-07-31 23:59 becomes 2020-07-31.
            return date.ToString("yyyy-MM-dd");
        }
    }
}
