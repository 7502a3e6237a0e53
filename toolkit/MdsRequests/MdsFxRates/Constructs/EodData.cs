/*
 * Newtonsoft.Json model for one end-of-day row inside FxHistory.EndOfDayDataList, mapped from the
 * lowercase keys MDS returns.
 */
using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{
    /// <summary>
    /// MDS returns the props in lower case.
    /// </summary>
    /// <remarks>
    /// Ex: /foreign-exchange/
    /// </remarks>
    public class EodData
    {
        [JsonProperty("date")] 
        public DateTime Date { get; set; }
        [JsonProperty("changepercent")] 
        public double ChangeByPercent { get; set; }
        [JsonProperty("change")] 
        public double ChangeByValue { get; set; }
        /// <summary>
        /// Only this field is nullable, so a JSON null is accepted here; a null in any other
        /// numeric field fails deserialization.
        /// </summary>
        [JsonProperty("totaltrades")] 
        public int? TotalTrades { get; set; }
        [JsonProperty("asksize")] 
        public int AskSize { get; set; }
        [JsonProperty("high")] 
        public double HighPrice { get; set; }
        [JsonProperty("low")] 
        public double LowPrice { get; set; }
        [JsonProperty("ask")] 
        public double AskPrice { get; set; }
        [JsonProperty("bidsize")] 
        public int BidSize { get; set; }
        /// <summary>
        /// A missing key leaves the default 0 rather than failing.
        /// </summary>
        [JsonProperty("avolume")] 
        public int AdjustedVolume { get; set; }
        [JsonProperty("bid")] 
        public double BidPrice { get; set; }
        [JsonProperty("close")] 
        public double ClosePrice { get; set; }
        [JsonProperty("open")] 
        public double OpenPrice { get; set; }
        [JsonProperty("sharevolume")] 
        public int ShareVolume { get; set; }
    }
}
