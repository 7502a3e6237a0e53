using System.Collections.Generic;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using XlInterface;

namespace ResearchUtilities.Enforcer
{
    /// <summary>The workbook and formatting calls in the shapes RowNameEnforcer uses.</summary>
    public static class RowNameEnforcerCallExtensions
    {
        /// <summary>
        /// Names the range, replacing the name if it exists (as Excel's Names.Add does); in the row/column format the name
        /// refers to the range's entire row.
        /// </summary>
        public static IName AddName(this IWorkbook workbook, string identifier, IRange refersTo, bool useRowColumnNameFormat)
        {
            return workbook.AddName(identifier, useRowColumnNameFormat ? refersTo.EntireRow : refersTo, overrideExistingName: true);
        }

        /// <summary>
        /// Removes one name by wrapping it in a one-element array for the workbook's batch
        /// RemoveNames.
        /// </summary>
        public static void RemoveNames(this IWorkbook workbook, string name)
        {
            workbook.RemoveNames(new[] { name });
        }

        /// <summary>
        /// Forwards to StringFormatter so RowNameEnforcer can call it on the row itself; the list
        /// overload below does the same for many rows.
        /// </summary>
        public static string FormatRowToRowAndColAPairString(this IRange row)
        {
            return StringFormatter.FormatRowToRowAndColAPairString(row);
        }

        public static string FormatListOfRowToRowAndColAPairsString(this IEnumerable<IRange> rows)
        {
            return StringFormatter.FormatListOfRowToRowAndColAPairsString(rows);
        }
    }
}
