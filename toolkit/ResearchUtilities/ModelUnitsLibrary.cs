/*
 * Builds a table that maps every non-deprecated unit string to a ten-field text row describing its
 * unit. Lookups come from `MdsUnits` using `JwtToken`. They are grouped into one `UnitHolder` per
 * unit URL and scale, and then each string in a holder gets its own copy of that holder's row.
 * `JwtToken` and `GetAllUnitStringLookups` are virtual, so a subclass can supply the token or the
 * lookup data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MdsRequests.MdsUnits;
using MdsRequests.MdsPricing;

namespace ResearchUtilities
{
    public class ModelUnitsLibrary
    {

        private string unitStringSeparator = ",";
        private string ratioDescriptionSeparator = " / ";
        /// <summary>
        /// Prints up to 24 decimals and drops trailing zeros, so a scale of 0.001 gives "0.001" and
        /// 1000 gives "1000".
        /// </summary>
        private string decimalFormat = "0.########################";

        /// <summary>
        /// `Dictionary.Add` throws `ArgumentException` if one unit string falls in two holders, for
        /// example the same string listed under two scales.
        /// </summary>
        public Dictionary<string, string[]> GetUnitLibrary()
        {
            Dictionary<string, string[]> units = new Dictionary<string, string[]>();

            foreach (UnitHolder unit in GetUnitHolders())
            {
                foreach (string unitString in unit.UnitStrings)
                {
                    // For a holder with strings "m" and "metre", keys "m" and "metre" both get a
                    // row whose first field is "m,metre".
                    units.Add(unitString,
                        new string[] {
                            String.Join(unitStringSeparator, unit.UnitStrings), // joined list of unit strings
                            unit.PrimaryUnitString, // primary unit string
                            unit.UnitInformation.UnitType,
                            unit.UnitInformation.Group,
                            unit.UnitInformation.IsInexact.ToString(),
                            unit.UnitInformation.Description,
                            unit.UnitInformation.Symbol,
                            unit.Scale.ToString(decimalFormat),
                            GetRatioDescriptionNumerator(unit),
                            GetRatioDescriptionDenominator(unit),
                    });
                }
            }
            return units;
        }

        /// <summary>
        /// Grouping on URL plus scale splits one unit listed at scales 1 and 1000 into two holders.
        /// The `IsPrimary` `First()` throws `InvalidOperationException` when a group has no primary
        /// string.
        /// </summary>
        private List<UnitHolder> GetUnitHolders()
        {
            return GetAllUnitStringLookups().Where(usl => usl.IsDeprecated == false).ToList()
                .GroupBy(r => new Tuple<string, double>(r.Unit.SelfUrl, r.Scale)).Select(grp => new UnitHolder(
                    grp.First().Unit, grp.Select(u => u.UnitString).ToArray(), grp.Where(r => r.IsPrimary).First().UnitString,
                    grp.First().Scale
                )).ToList();
        }

        /// <summary>
        /// The default token is fetched when the object is constructed, and a caller can replace it
        /// before any lookup.
        /// </summary>
        public virtual string JwtToken { private get; set; } = global::MdsRequests.Auth.App.Jwt.Get();
        private MdsUnits MdsUnits { get; } = new MdsUnits();

        public virtual List<UnitStringLookupsResult> GetAllUnitStringLookups()
        {
            // `.Result` blocks until the request finishes, and a failure surfaces as an
            // `AggregateException`.
            return MdsUnits.GetAllUnitStringLookups(JwtToken, 50).Result;
        }

        /// <summary>
        /// A numerator that is itself a ratio is written as its two descriptions, for example
        /// "metre / second". A simple numerator gives its own description, and a unit without one
        /// gives an empty string.
        /// </summary>
        private string GetRatioDescriptionNumerator(UnitHolder unit)
        {
            if (unit.UnitInformation.Numerator == null)
            {
                return string.Empty;
            }

            return unit.UnitInformation.Numerator.Numerator != null
                ? $"{unit.UnitInformation.Numerator.Numerator.Description}{ratioDescriptionSeparator}{unit.UnitInformation.Numerator.Denominator.Description}"
                : unit.UnitInformation.Numerator.Description;
        }

        /// <summary>
        /// Mirrors the numerator logic for the denominator side.
        /// </summary>
        private string GetRatioDescriptionDenominator(UnitHolder unit)
        {
            if (unit.UnitInformation.Denominator == null)
            {
                return string.Empty;
            }

            return unit.UnitInformation.Denominator.Numerator != null
                ? $"{unit.UnitInformation.Denominator.Numerator.Description}{ratioDescriptionSeparator}{unit.UnitInformation.Denominator.Denominator.Description}"
                : unit.UnitInformation.Denominator.Description;
        }

        /// <summary>
        /// Holds one group: its unit strings, its primary string, its scale and the shared unit
        /// record.
        /// </summary>
        private struct UnitHolder
        {
            public string[] UnitStrings;
            public string PrimaryUnitString;
            public double Scale;
            public Unit UnitInformation;

            public UnitHolder(Unit unitInformation, string[] unitStrings, string primaryUnitString, double scale)
            {
                this.UnitInformation = unitInformation;
                this.UnitStrings = unitStrings;
                this.PrimaryUnitString = primaryUnitString;
                this.Scale = scale;
            }
        }

    }
}
