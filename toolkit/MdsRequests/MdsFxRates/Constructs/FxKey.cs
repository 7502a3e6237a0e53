using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{
    /// <summary>
    /// MDS returns the props in lower case.
    /// </summary>
    /// <remarks>
    /// Ex: /foreign-exchange/
    /// </remarks>
    public class FxKey
    {
        /// <summary>
        /// Unlike the other FX types, these keys are camelCase, matching how the service spells
        /// them.
        /// </summary>
        [JsonProperty("exShName")]
        public string SymbolExchangeShortName { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }

        [JsonProperty("exchange")]
        public string Exchange { get; set; }

        [JsonProperty("exLgName")]
        public string SymbolExchangeLongName { get; set; }
    }
}
