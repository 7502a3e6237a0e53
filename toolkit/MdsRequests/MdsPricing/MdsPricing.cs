/*
 * Builds historical-pricing query URLs and turns the service's reply into end-of-day rows. Both
 * public methods follow one path. GetUrl composes the query from a ticker, optional start and end
 * dates and fixed adjustment flags, and ReturnMdsResponse from the base class sends it with
 * retries and deserialises a HistoricalPricingRootObject. The first PriceHistory's EndOfDayDatas
 * are then unwrapped. GetLastClosePrice asks for the last 30 days and keeps only the final row,
 * while GetPricingDataHistory returns the whole list, or null when the request did not succeed.
 */
using MdsRequests.Auth;
using MdsRequests.MdsPricing.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MdsRequests.MdsPricing
{
    /// <summary>
    /// Top level of the pricing results. MdsPricing reads only the first entry of PriceHistories.
    /// </summary>
    public class Results
    {
        [Newtonsoft.Json.JsonProperty("copyright")]
        public string Copyright { get; set; }

        [Newtonsoft.Json.JsonProperty("symbolcount")]
        public int SymbolCount { get; set; }

        [Newtonsoft.Json.JsonProperty("history")]
        public List<PriceHistory> PriceHistories { get; set; }
    }
}

namespace MdsRequests.MdsPricing
{
    public class MdsPricing : MdsRequestsBase
    {
        private static readonly string PricingUrl = MdsBaseProps.BaseApiUrl + "historical-pricing/";

        /// <summary>
        /// A negative day offset. Added to DateTime.Today, it puts the start of the window 30
        /// calendar days before today.
        /// </summary>
        private const double DefaultDays = -30;

        public MdsResponse<EndOfDayData> GetLastClosePrice(string jwt, string thomsonTicker, int? timeout = default)
        {
            // Only a start date is passed. ConvertDateTimeToMdsUrlDate(null) returns null, which
            // concatenates as an empty string, so the URL carries "&end=" with no value.
            var requestUrl = GetUrl(thomsonTicker, DateTime.Today.AddDays(DefaultDays));

            var mdsResponse = ReturnMdsResponse<HistoricalPricingRootObject>(requestUrl, jwt, timeout: timeout);

            // A failed request leaves Result at its default because ParseMdsResponse deserialises
            // only successful bodies, so the null-conditional chain yields null without a separate
            // success check.
            var pricingData = new MdsResponse<EndOfDayData>(
                mdsResponse.Response, 
                    mdsResponse.Result
                    // PriceHistories can only ever have a single entry, so safe to extract first
                    ?.Results?.PriceHistories?.FirstOrDefault()
                    // PriceHistories.EndOfDayData's index corresponds to day in chronological order - DateTime.Today's equivalent - DefaultDays
                    ?.EndOfDayDatas?.LastOrDefault()
                );

            return pricingData;
        }

        public virtual MdsResponse<List<EndOfDayData>> GetPricingDataHistory(string jwt, string thomsonTicker, DateTime? startDate = null, DateTime? endDate = null, int? timeout = default)
        {
            var requestUrl = GetUrl(thomsonTicker, startDate, endDate);

            var mdsResponse = ReturnMdsResponse<HistoricalPricingRootObject>(requestUrl, jwt, timeout: timeout);

            // Null is returned both for an unsuccessful request and for a successful one whose
            // history is empty or missing.
            List<EndOfDayData> pricingHistory = mdsResponse.IsSuccessful
                ? mdsResponse
                    // No need to control for user specifying endDate == DateTime.Today, because MDS will never return a record for today
                    ?.Result?.Results?.PriceHistories?.FirstOrDefault()?.EndOfDayDatas
                : null;

            return new MdsResponse<List<EndOfDayData>>(
                mdsResponse.Response,
                pricingHistory);
        }

        /// <summary>
        /// For ticker X with only a start date, this yields PricingUrl +
        /// "?ticker=X&amp;start=Y-M-D&amp;end=&amp;adjusted=true&amp;adjustmentType=SO". Every call
        /// fixes the two adjustment parameters.
        /// </summary>
        private string GetUrl(string thomsonTicker, DateTime? beginningDate = null, DateTime? endingDate = null)
        {
            string escapedThomsonTicker = thomsonTicker;
            string escapedStartDate = ConvertDateTimeToMdsUrlDate(beginningDate);
            string escapedEndDate = ConvertDateTimeToMdsUrlDate(endingDate);

            return PricingUrl +
                   "?" +
                   "ticker=" + escapedThomsonTicker +
                   "&start=" + escapedStartDate +
                   "&end=" + escapedEndDate +
                   "&adjusted=true" +
                   "&adjustmentType=SO";
        }

        private string ConvertDateTimeToMdsUrlDate(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                // Month and day are not zero-padded, so day 3 of month 5 becomes Y-5-3 rather than
                // Y-05-03.
                var constructedDateTimeString = $"{dateTime?.Year}-{dateTime?.Month}-{dateTime?.Day}";

                // EscapeDataString leaves digits and hyphens unchanged, so the date string passes
                // through as it is.
                return Uri.EscapeDataString(constructedDateTimeString);
            }
            else
            {
                return null;
            }
        }
    }
}
