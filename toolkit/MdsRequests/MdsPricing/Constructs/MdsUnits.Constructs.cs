/*
 * Newtonsoft.Json models for the historical-pricing reply. HistoricalPricingRootObject wraps the
 * Results type declared beside MdsPricing, whose history entries are PriceHistory objects. Each
 * PriceHistory carries equity names, the exchange Key, the requested date range and a list of
 * daily EndOfDayData rows. JsonProperty attributes bind the lower-case wire names to these
 * properties, so renaming a C# property does not affect parsing, while changing an attribute
 * string does.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MdsRequests.MdsPricing.Constructs
{
    /// <summary>
    /// One trading day of prices and volumes. TotalTrades is the only nullable member, so a JSON
    /// null in any other numeric or date field makes deserialisation throw.
    /// </summary>
    public class EndOfDayData
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("changepercent")]
        public double ChangePercent { get; set; }

        [JsonProperty("high")]
        public double High { get; set; }
        [JsonProperty("low")]
        public double Low { get; set; }

        [JsonProperty("vwap")]
        public double VolumeWeightedAveragePrice { get; set; }

        [JsonProperty("change")]
        public double Change { get; set; }

        /// <summary>
        /// Can be interpreted as nullable
        /// </summary>
        [JsonProperty("totaltrades")]
        public int? TotalTrades { get; set; }

        [JsonProperty("avolume")]
        public long AVolume { get; set; }

        [JsonProperty("close")]
        public double Close { get; set; }

        [JsonProperty("totalvalue")]
        public double TotalValue { get; set; }

        [JsonProperty("open")]
        public double Open { get; set; }

        [JsonProperty("sharevolume")]
        public long ShareVolume { get; set; }
    }

    public class EquityInfo
    {
        [JsonProperty("longname")]
        public string LongName { get; set; }

        [JsonProperty("shortname")]
        public string ShortName { get; set; }
    }

    public class HistoricalPricingRootObject
    {
        [JsonProperty("results")]
        public Results Results { get; set; }
    }

    public class Key
    {
        [JsonProperty("exShName")]
        public string ExShName { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }

        [JsonProperty("exchange")]
        public string Exchange { get; set; }

        [JsonProperty("exLgName")]
        public string ExLgName { get; set; }
    }

    public class PriceHistory
    {
        [JsonProperty("equityinfo")]
        public EquityInfo EquityInfo { get; set; }

        /// <summary>
        /// Can be interpreted as nullable.
        /// </summary>
        [JsonProperty("unadjusted", NullValueHandling = NullValueHandling.Ignore)]
        public bool Unadjusted { get; set; }

        /// <summary>
        /// Can be interpreted as nullable
        /// </summary>
        [JsonProperty("adjusted", NullValueHandling = NullValueHandling.Ignore)]
        public bool Adjusted { get; set; }

        /// <summary>
        /// Start and End are non-nullable DateTime values, so a null start or end in the JSON fails
        /// deserialisation instead of leaving a default.
        /// </summary>
        [JsonProperty("start")]
        public DateTime Start { get; set; }

        [JsonProperty("end")]
        public DateTime End { get; set; }

        /// <summary>
        /// Rows are kept in the order the service sends them, and MdsPricing.GetLastClosePrice
        /// takes the last row as the most recent close.
        /// </summary>
        [JsonProperty("eoddata")]
        public List<EndOfDayData> EndOfDayDatas { get; set; }

        [JsonProperty("key")]
        public Key Key { get; set; }

        [JsonProperty("symbolstring")]
        public string SymbolString { get; set; }
    }
}
