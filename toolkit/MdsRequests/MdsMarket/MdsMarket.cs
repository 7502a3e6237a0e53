// ReSharper disable once CheckNamespace

using System;
using MdsRequests.MdsThirdPartyDataAccess;
using MdsRequests.MdsMarket.Constructs;
using Newtonsoft.Json;
using RestSharp;


namespace MdsRequests.MdsMarket
{
    // multiple inheritance is not allowed, and several other classes inherit specific functionality from MdsRequestsBase

    public class MdsMarket : MdsRequestsBase
    {
        /// <summary>
        /// This method can be used to get historical stock price information for given company (e.g. AAPL)
        /// </summary>
        /// <param name="jwt">token used for autentication</param>
        /// <param name="csin">unique id of the company</param>
        /// <remarks>
        /// Ex: /market-data/
        /// </remarks>
        /// <returns>General information about the given marekt</returns>
        public virtual MdsResponse<MarketsRootResponse> GetMarketPricingDataHistory(string jwt, string csin, int? timeout = null)
        {
            // Market data comes from a URL resolved per company by the third-party links call, not
            // from the base API URL.
            var thirdPartyDataAccess = new MdsThirdPartyDataAccess.MdsThirdPartyDataAccess();
            // .Result blocks until the links lookup finishes; jwt is used only for that lookup,
            // and the market request itself carries no token.
            var result = thirdPartyDataAccess.GetThirdPartyDataLinks(jwt, csin, timeout).Result;
            var client = new RestClient(result.MarketUrl);

            var request = new RestRequest(Method.GET);
            // Unlike the other overload, exceptions thrown while executing are not caught here and
            // reach the caller.
            var httpResponse = client.Execute(request);

            return GetMarketsRootResponse(httpResponse);
        }

        /// <summary>
        /// This method can be used to get historical stock price information for given company (e.g. AAPL)
        /// </summary>
        /// <param name="jwt">token used for autentication</param>
        /// <param name="dravovoId">unique id of the company</param>
        /// <param name="exchangeTicker">stock exchange ticker (e.g. AAPL for Apple Inc.)</param>
        /// <remarks>
        /// Ex: /market-data/
        /// </remarks>
        /// <returns>General information about the given marekt</returns>
        public virtual MdsResponse<MarketsRootResponse> GetMarketPricingDataHistory(string jwt, string dravovoId, string exchangeTicker, int? timeout = null)
        {
            var thirdPartyDataAccess = new MdsThirdPartyDataAccess.MdsThirdPartyDataAccess();
            var result = thirdPartyDataAccess.GetThirdPartyDataLinks(jwt, dravovoId, exchangeTicker, timeout).Result;
            var url = result.MarketUrl;
            var client = new RestClient(url);
            var request = new RestRequest(Method.GET);

            IRestResponse httpResponse;
            try
            {
                 httpResponse = client.Execute(request);
            }
            catch (Exception)
            {
                // Callers must handle null: a thrown request yields null, while HTTP errors still
                // yield an MdsResponse.
                return null;
            }

            return GetMarketsRootResponse(httpResponse);
        }

        /// <summary>
        /// Shared by both overloads; content is deserialized only on success with a non-empty body,
        /// otherwise the data is null.
        /// </summary>
        internal MdsResponse<MarketsRootResponse> GetMarketsRootResponse(IRestResponse response)
        {
            MarketsRootResponse materialCommodities = null;
            if (response.IsSuccessful && !string.IsNullOrEmpty(response.Content))
            {
                materialCommodities =
                    JsonConvert.DeserializeObject<MarketsRootResponse>(response.Content);
            }

            return new MdsResponse<MarketsRootResponse>(response, materialCommodities);
        }
    }
}
