/*
 * Newtonsoft.Json target for a company: its name and a nested tickers object, read from lowercase
 * JSON keys.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ToolkitUtilities.MDS
{
    [ExcludeFromCodeCoverage]
    public class CompanyInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tickers")]
        public Tickers Tickers { get; set; }
    }
}
