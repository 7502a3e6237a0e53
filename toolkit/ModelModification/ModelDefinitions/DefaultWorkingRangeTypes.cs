/*
 * Picks the working-range type key for a worksheet. It maps the column manager's period layout to
 * a layout-specific default key, then falls back to the generic "Default" key when the supplied
 * definitions lack that key. A layout outside the three handled values throws rather than falling
 * back.
 */
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Constants;
using System;
using System.Collections.Generic;
using ModelModification.RowDefinitions;

namespace ModelModification.ModelDefinitions
{
    public static class DefaultWorkingRangeTypes
    {
        public const string DefaultAnyLayout = "Default";
        public const string DefaultQfy = "DefaultQFY";
        public const string DefaultHfy = "DefaultHFY";
        public const string DefaultQhfy = "DefaultQHFY";

        public static string GetDefaultWorkingRangeType(StandardWorksheet standardWorksheet,
            Dictionary<string, RowWorkingRangeDefinition> workingRangeDefinitions)
        {
            var layoutSpecificDefault = GetDefaultLayoutSpecificWorkingRangeType(standardWorksheet);
            // Only the layout-specific key is checked for presence; the fallback is returned
            // unchecked. For example, an Hfy worksheet gives "DefaultHFY" if that key is in the
            // dictionary, otherwise "Default".
            return workingRangeDefinitions.ContainsKey(layoutSpecificDefault)
                ? layoutSpecificDefault
                : DefaultAnyLayout;
        }

        public static string GetDefaultLayoutSpecificWorkingRangeType(StandardWorksheet standardWorksheet)
        {
            switch (standardWorksheet.ColumnManager.PeriodLayout)
            {
                case PeriodLayout.Qfy:
                    return DefaultQfy;
                case PeriodLayout.Hfy:
                    return DefaultHfy;
                case PeriodLayout.Qhfy:
                    return DefaultQhfy;
                default:
                    // This throws before GetDefaultWorkingRangeType can apply its fallback, so an
                    // unhandled layout fails even when a "Default" definition exists.
                    throw new ArgumentException($"Period layout {standardWorksheet.ColumnManager.PeriodLayout} was an unexpected type.");
            }
        }
    }
}
