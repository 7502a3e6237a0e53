using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a unit
    /// </summary>
    public class Unit : BaseEquityModelClass<Unit>
    {
        private string unitType;
        private bool unitTypeDeprecated;
        private string description;
        private string group;
        private string symbol;
        /// <summary>
        /// Four fields refer to Unit itself, so a ratio unit can nest units inside its numerator
        /// and denominator to any depth.
        /// </summary>
        private Unit numerator;
        private Unit numeratorInformation;
        private Unit denominator;
        private Unit denominatorInformation;
        private List<string> primaryUnitStrings;
        private bool inexact;
        private bool deprecated;

        /// <summary>
        /// Gets or sets the type of unit
        /// EG monetary / currency ratio / unitless
        /// </summary>
        [JsonProperty("unit_type")]
        public string UnitType
        {
            // Keys are the private field names, not the JSON names.
            get { return (string) this.SafeReturn("unitType", false); }
            set { unitType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit type is deprecated
        /// </summary>
        [JsonProperty("unit_type_deprecated")]
        public bool UnitTypeDeprecated
        {
            // Unboxing to bool throws on null rather than giving false.
            get { return (bool) this.SafeReturn("unitTypeDeprecated", false); }
            set { unitTypeDeprecated = value; }
        }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        [JsonProperty("description")]
        public string Description
        {
            get { return (string) this.SafeReturn("description", false); }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the group the unit belongs in
        /// EG currency / etc
        /// </summary>
        [JsonProperty("group")]
        public string Group
        {
            get { return (string) this.SafeReturn("group", false); }
            set { group = value; }
        }

        /// <summary>
        /// Gets or sets the symbol
        /// </summary>
        [JsonProperty("symbol")]
        public string Symbol
        {
            get { return (string) this.SafeReturn("symbol", false); }
            set { this.symbol = value; }
        }

        /// <summary>
        /// Gets or sets the numerator, it is an object of the unit class
        /// </summary>
        [JsonProperty("numerator")]
        public Unit Numberator
        {
            // The property name is Numberator, but JSON binding goes through "numerator". Only the
            // four nested-Unit getters pass true to SafeReturn, while every other getter passes
            // false.
            get { return (Unit) this.SafeReturn("numerator", true); }
            set { numerator = value; }
        }

        /// <summary>
        /// Gets or sets the numberator information, it is an object of the unit class
        /// </summary>
        [JsonProperty("numerator_information")]
        public Unit NumeratorInformation
        {
            // Passes true, as the other nested-Unit getters do.
            get { return (Unit) this.SafeReturn("numeratorInformation", true); }
            set { numeratorInformation = value; }
        }

        /// <summary>
        /// Gets or sets the denominator, it is an object of the unit class
        /// </summary>
        [JsonProperty("denominator")]
        public Unit Denominator
        {
            // Passes true, matching Numberator.
            get { return (Unit) this.SafeReturn("denominator", true); }
            set { denominator = value; }
        }

        /// <summary>
        /// Gets or sets the denominator information, it is an object of the unit class
        /// </summary>
        [JsonProperty("denominator_information")]
        public Unit DenominatorInformation
        {
            // Passes true, matching the other nested-Unit getters.
            get { return (Unit) this.SafeReturn("denominatorInformation", true); }
            set { denominatorInformation = value; }
        }

        /// <summary>
        /// Gets or sets a list of primary unit strings
        /// </summary>
        [JsonProperty("primary_unit_strings")]
        public List<string> PrimaryUnitStrings
        {
            // The list is returned as held, not copied.
            get { return (List<string>) this.SafeReturn("primaryUnitStrings", false); }
            set { primaryUnitStrings = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit type is inexact
        /// </summary>
        [JsonProperty("inexact")]
        public bool Inexact
        {
            // Unboxing to bool throws on null.
            get { return (bool) this.SafeReturn("inexact", false); }
            set { inexact = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit is deprecated
        /// </summary>
        [JsonProperty("deprecated")]
        public bool Deprecated
        {
            // Separate from UnitTypeDeprecated: this flag is for the unit, and that one is for its
            // type.
            get { return (bool) this.SafeReturn("deprecated", false); }
            set { this.deprecated = value; }
        }

    }
}
