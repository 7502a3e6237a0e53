/*
 * Newtonsoft.Json target that reads a period's "name" key into PeriodName.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ToolkitUtilities.MDS
{
    [ExcludeFromCodeCoverage]
    public class PeriodInfo
    {
        [JsonProperty("name")]
        public string PeriodName { get; set; }
    }
}
