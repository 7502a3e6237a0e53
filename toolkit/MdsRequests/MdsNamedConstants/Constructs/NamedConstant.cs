/*
 * Newtonsoft.Json model for a named numeric constant with its unit lookup and a self link.
 */
using Newtonsoft.Json;
using MdsRequests.MdsUnits;
using Newtonsoft.Json.Converters;

namespace MdsRequests.MdsNamedConstants.Constructs
{

    public class NamedConstant
    {
        
        [JsonProperty("name")]
        public string Name { get; set; } // e.g. employee_rate_of_increase
        [JsonProperty("description")]
        public string Description { get; set; } // e.g. Rate of increase per employee per year
        /// <summary>
        /// Non-nullable, so a JSON null here fails deserialization, while a missing key leaves 0.
        /// </summary>
        [JsonProperty("value")]
        public double Value { get; set; }
        
        [JsonProperty("unit_string_lookup")]
        public UnitStringLookupsResult UnitStringLookup { get; set; }

        [JsonProperty("self")]
        public string SelfUrl { get; set; }


    }

}
