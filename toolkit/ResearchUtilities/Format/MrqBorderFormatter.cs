/*
 * Applies the Mrq border to standard worksheets. The workbook overload selects the worksheets that
 * exist and are standard, and formats each one. The worksheet overload works out the last row and
 * passes rows 1 to that row to the row-range overload.
 */
using QuavaNix;
using QuavaNix.Construct;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.Format
{
    public static partial class MrqBorderFormatter
    {
        /// <summary>
        /// Borders cleared on the Mrq range; the column range list below also clears the left edge.
        /// </summary>
        private static readonly BorderIndex[] BordersToRemoveMrqRange = { BorderIndex.InsideHorizontal, BorderIndex.InsideVertical, BorderIndex.DiagonalDown, BorderIndex.DiagonalUp, BorderIndex.EdgeRight };
        private static readonly BorderIndex[] BordersToRemoveMrqColumnRange = { BorderIndex.InsideHorizontal, BorderIndex.InsideVertical, BorderIndex.DiagonalDown, BorderIndex.DiagonalUp, BorderIndex.EdgeRight, BorderIndex.EdgeLeft };

        public static void ApplyMrqBorder(StandardWorksheet worksheet)
        {
            // Stops one row above the expected last row when the worksheet has one, or else uses
            // the row of the last data cell; an expected last row at 200 gives rows 1 to 199.
            int lastRow = worksheet.GetExpectedLastRow() is IRange lastRowRange ? lastRowRange.Row - 1 : worksheet.Worksheet.GetLastDataCell().Row;
            ApplyMrqBorder(worksheet, 1, lastRow);
        }

        public static void ApplyMrqBorder(LanvoraWorkbook lanvoraWorkbook)
        {
            // Exists() is tested before the type, so worksheets absent from the workbook are
            // skipped.
            lanvoraWorkbook.LanvoraWorksheets.Where(w => w.Exists() && w is StandardWorksheet).ToList().ForEach(w => ApplyMrqBorder((StandardWorksheet)w));
        }

    }
}
