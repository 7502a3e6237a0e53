/*
 * Newtonsoft.Json models for the unit-string lookup API. UnitStringLookupsRootObject is one page
 * holding a count, next and previous links, and its results. Each UnitStringLookupsResult pairs a
 * unit string and a scale with a Unit, and a Unit can nest further Units as its numerator and
 * denominator.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MdsRequests.MdsUnits
{
    public class Unit
    {
        [JsonProperty("unit_type")]
        public string UnitType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }

        /// <summary>
        /// The type is recursive: Newtonsoft builds nested Units as deep as the JSON goes, and a
        /// missing field leaves the property null.
        /// </summary>
        [JsonProperty("numerator")]
        public Unit Numerator { get; set; }

        [JsonProperty("denominator")]
        public Unit Denominator { get; set; }

        [JsonProperty("inexact")]
        public bool IsInexact { get; set; }

        [JsonProperty("deprecated")]
        public bool IsDeprecated { get; set; }

        [JsonProperty("self")]
        public string SelfUrl { get; set; }
    }

    public class UnitStringLookupsResult
    {
        [JsonProperty("unit_string")]
        public string UnitString { get; set; }

        [JsonProperty("unit")]
        public Unit Unit { get; set; }

        [JsonProperty("scale")]
        public double Scale { get; set; }

        [JsonProperty("primary")]
        public bool IsPrimary { get; set; }

        [JsonProperty("deprecated")]
        public bool IsDeprecated { get; set; }

        [JsonProperty("self")]
        public string SelfUrl { get; set; }
    }

    public class UnitStringLookupsRootObject
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// MdsUnits keeps requesting pages until this is null.
        /// </summary>
        [JsonProperty("next")]
        public string Next { get; set; }

        /// <summary>
        /// Typed as object, so it holds whatever JSON value arrives without conversion.
        /// </summary>
        [JsonProperty("previous")]
        public object Previous { get; set; }

        [JsonProperty("results")]
        public List<UnitStringLookupsResult> Results { get; set; }
    }
}
