/*
 * Newtonsoft.Json model for one day of market-data prices within MarketsRootResponse.DailyPrices.
 */
using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsMarket.Constructs
{
    /// <summary>
    /// MDS returns the props in snake_case.
    /// </summary>
    /// <remarks>
    /// Ex: /market-data/
    /// </remarks>
    public class DailyPriceData
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Every price field is nullable, so days with JSON nulls still deserialize and leave gaps
        /// as null.
        /// </summary>
        [JsonProperty("close")]
        public double? Close { get; set; }

        [JsonProperty("open")]
        public double? Open { get; set; }

        [JsonProperty("high")]
        public double? High { get; set; }

        [JsonProperty("low")]
        public double? Low { get; set; }

        [JsonProperty("daily_change")]
        public double? DailyChange { get; set; }

        [JsonProperty("daily_change_percent")]
        public double? DailyChangePercent { get; set; }
    }
}
