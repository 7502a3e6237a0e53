using ToolkitUtilities;
using XlInterface;

namespace Updater.WorkExtrapolator.ColumnExtrapolation
{
    /// <summary>
    /// The extension forms of the toolkit helpers the column extrapolators call on cells and period types
    /// </summary>
    public static class ExtrapolationExtensions
    {
        /// <summary>
        /// Extension forms so extrapolators can call cell.GetCellDoubleValue() and
        /// periodType.GetSubyearsInGroup(); each only forwards to the toolkit helper.
        /// </summary>
        public static double GetCellDoubleValue(this IRange cell)
        {
            return LanvoraWorkbookExtensions.GetCellDoubleValue(cell);
        }

        public static int GetSubyearsInGroup(this string periodType)
        {
            return PeriodGroupingUtilities.GetSubyearsInGroup(periodType);
        }
    }
}
