/*
 * Newtonsoft.Json target for one equity model series, holding its company and its latest equity
 * model. Any key missing from the JSON leaves its property null.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ToolkitUtilities.MDS
{
    [ExcludeFromCodeCoverage]
    public class EquityModelSeries
    {
        [JsonProperty("csin")]
        public string Csin { get; set; }

        [JsonProperty("company")]
        public CompanyInfo Company { get; set; }

        [JsonProperty("latest_equity_model")]
        public EquityModelInfo LatestEquityModel { get; set; }
    }
}
