/*
 * Maps a worksheet's period layout to a layout-specific default working range type key, and falls
 * back to the any-layout key when the given definitions dictionary has no entry for it.
 */
using System;
using System.Collections.Generic;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Construct;
using ModelModification.RowDefinitions;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    public static class WorkingRangeTypes
    {
        #region Default Working Range Types

        // Available range types: All, Quarterly, Semi-Annual, and Quarterly-Semi-Annual.
        public const string DefaultAnyLayout = "Default";
        public const string DefaultQfy = "DefaultQFY";
        public const string DefaultHfy = "DefaultHFY";
        public const string DefaultQhfy = "DefaultQHFY";

        public static string GetDefaultWorkingRangeType(StandardWorksheet standardWorksheet,
            Dictionary<string, RowWorkingRangeDefinition> workingRangeDefinitions)
        {
            string preferred = GetDefaultLayoutSpecificWorkingRangeType(standardWorksheet);
            // For example, a Quarterly worksheet yields DefaultQFY; if the dictionary lacks that
            // key, Default is returned without checking that Default itself is present.
            return !workingRangeDefinitions.ContainsKey(preferred) ? DefaultAnyLayout : preferred;
        }

        public static string GetDefaultLayoutSpecificWorkingRangeType(StandardWorksheet standardWorksheet)
        {
            switch (standardWorksheet.ColumnManager.PeriodLayout)
            {
                case PeriodLayout.Quarterly:
                    return DefaultQfy;
                case PeriodLayout.SemiAnnual:
                    return DefaultHfy;
                case PeriodLayout.QuarterlySemiAnnual:
                    return DefaultQhfy;
                // Any other layout throws here, so GetDefaultWorkingRangeType passes the exception
                // on instead of falling back to Default.
                default:
                    throw new ArgumentException(
                        $"Period layout {standardWorksheet.ColumnManager.PeriodLayout} was an unexpected type.");
            }
        }

        #endregion
    }
}
