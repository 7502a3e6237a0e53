using Newtonsoft.Json;

namespace ToolkitUtilities.SourceFileAttributionDao
{
    /// <summary>
    /// One source file attribution: the model value of a row (z-name) in a period, and where in a filing it comes from.
    /// </summary>
    public class SourceFileAttributionItem
    {
        [JsonProperty("csin")]
        public string Csin { get; set; }

        [JsonProperty("zName")]
        public string ZName { get; set; }

        [JsonProperty("period")]
        public string Period { get; set; }

        /// <summary>
        /// Numeric value. The formatted text is kept separately in ValueInCurrencyOrDateFormat.
        /// </summary>
        [JsonProperty("modelValue")]
        public double ModelValue { get; set; }

        [JsonProperty("valueInCurrencyOrDateFormat")]
        public string ValueInCurrencyOrDateFormat { get; set; }

        [JsonProperty("valueURL")]
        public string ValueURL { get; set; }

        [JsonProperty("filingSource")]
        public string FilingSource { get; set; }
    }
}
