/*
 * Plain data holder for a JSON object whose "names" array and "description" string map onto the
 * two properties through Newtonsoft.Json attributes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceFileAttribution
{
    [ExcludeFromCodeCoverage]
    public class NamesMapping
    {
        [JsonProperty("names")]
        public List<string> Names { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
