/*
 * Period statistics attached to MarketsRootResponse.PriceStatistics.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsMarket.Constructs
{
    /// <summary>
    /// MDS returns the props in snake_case.
    /// </summary>
    /// <remarks>
    /// Ex: /market-data/
    /// </remarks>
    public class PriceStatisticsData
    {
        /// <summary>
        /// JsonProperty is needed here because keys starting with a digit cannot be C# property
        /// names.
        /// </summary>
        [JsonProperty("52w_high")]
        public double? FiftyTwoWeekHigh { get; set; }

        [JsonProperty("52w_low")]
        public double? FiftyTwoWeekLow { get; set; }

        /// <summary>
        /// All values are nullable, so a JSON null stays null instead of failing deserialization.
        /// </summary>
        [JsonProperty("yoy_change")]
        public double? YearOverYearChange { get; set; }

        [JsonProperty("yoy_change_percent")]
        public double? YearOverYearChangePercent { get; set; }

        [JsonProperty("qoq_change")]
        public double? QuarterOverQuarterChange { get; set; }

        [JsonProperty("qoq_change_percent")]
        public double? QuarterOverQuarterChangePercent { get; set; }
    }
}
