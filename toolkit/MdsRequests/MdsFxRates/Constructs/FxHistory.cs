/*
 * One symbol's history inside FxRateInfo.History: Key and Info describe the symbol, and the start
 * and end dates bound EndOfDayDataList.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{
    /// <summary>
    /// MDS returns the props in lower case.
    /// </summary>
    /// <remarks>
    /// Ex: /foreign-exchange/
    /// </remarks>
    public class FxHistory
    {
        [JsonProperty("equityinfo")]
        public EquityInfo Info { get; set; }

        [JsonProperty("unadjusted")]
        public bool IsUnadjusted { get; set; }

        [JsonProperty("adjusted")]
        public bool IsAdjusted { get; set; }

        [JsonProperty("start")]
        public DateTime StartDate { get; set; }

        [JsonProperty("end")]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// One EodData per day in the requested range; an absent key leaves this list null.
        /// </summary>
        [JsonProperty("eoddata")]
        public List<EodData> EndOfDayDataList { get; set; }

        [JsonProperty("key")]
        public FxKey Key { get; set; }

        [JsonProperty("symbolstring")]
        public string SymbolString { get; set; }
    }
}
