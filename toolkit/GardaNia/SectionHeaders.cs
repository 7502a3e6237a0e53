/*
 * Declares one shared SectionHeader for each known Model worksheet section, pairing the header row
 * name with a short code. GetSectionHeaderDict returns these sections indexed by row name.
 */
using System.Collections.Generic;
using System.Linq;

namespace GardaNia
{
    public static partial class LanvoraNames
    {
        /// <summary>
        /// The Model worksheet's sections, by the row name of their section header row.
        /// </summary>
        public static class SectionHeaders
        {
            /// <summary>
            /// Each property is initialised once, so every caller gets the same nine instances.
            /// SectionHeader shows no Equals override, so reference comparison matches only these
            /// objects and not a new SectionHeader with equal strings.
            /// </summary>
            public static SectionHeader OperatingStats { get; } = new SectionHeader("MO_Section_OperatingStats", "OS");
            public static SectionHeader IncomeStatement { get; } = new SectionHeader("MO_Section_IncomeStatement", "IS");
            public static SectionHeader RevisedIncomeStatement { get; } = new SectionHeader("MO_Section_RevisedIncomeStatement", "RIS");
            public static SectionHeader BalanceSheet { get; } = new SectionHeader("MO_Section_BalanceSheet", "BS");
            public static SectionHeader CashFlowStatement { get; } = new SectionHeader("MO_Section_CashFlowStatement", "CF");
            public static SectionHeader CumulativeCashFlowStatement { get; } = new SectionHeader("MO_Section_CumulativeCashFlowStatement", "CCF");
            public static SectionHeader GuidanceAnalysis { get; } = new SectionHeader("MO_Section_GuidanceAnalysis", "GA");
            public static SectionHeader Tables { get; } = new SectionHeader("MO_Section_Tables", "TB");
            public static SectionHeader ModelChecks { get; } = new SectionHeader("MO_Section_ModelChecks", "MC");

            /// <summary>
            /// A new dictionary of the known section headers, keyed by Name (callers add the sections they find).
            /// </summary>
            public static Dictionary<string, SectionHeader> GetSectionHeaderDict()
            {
                // A fresh dictionary is built on each call, so sections a caller adds never show
                // up in later calls. ToDictionary throws ArgumentException on a repeated Name,
                // which the nine distinct names here avoid.
                return new[] { OperatingStats, IncomeStatement, RevisedIncomeStatement, BalanceSheet, CashFlowStatement, CumulativeCashFlowStatement, GuidanceAnalysis, Tables, ModelChecks }
                    .ToDictionary(s => s.Name);
            }
        }
    }
}
