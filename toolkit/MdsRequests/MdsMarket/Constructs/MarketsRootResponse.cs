/*
 * Top-level model that GetMarketsRootResponse deserializes from the market URL, combining summary
 * statistics with the daily price list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsMarket.Constructs
{
    /// <summary>
    /// MDS returns the props in snake_case.
    /// </summary>
    /// <remarks>
    /// Ex: /market-data/
    /// </remarks>
    public class MarketsRootResponse
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("price_statistics")]
        public PriceStatisticsData PriceStatistics { get; set; }

        [JsonProperty("daily_prices")]
        public List<DailyPriceData> DailyPrices { get; set; }
    }
}
