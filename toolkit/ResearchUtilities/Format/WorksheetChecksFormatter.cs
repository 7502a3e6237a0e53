/*
 * Paints check rows green across a standard worksheet. FormatAllNamedChecks runs only for a
 * worksheet that has its own names manager. It walks column A from the first working row to the
 * last filled row in that column. It colours each row carrying a name that contains the checks
 * marker, except that on the Model it skips rows inside the bottom checks range.
 */
using GardaNia;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.NamesManagement;
using System;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class WorksheetChecksFormatter
    {
        public static void ApplyChecksFormatting(IRange range)
        {
            // Green fill with the default value font colour.
            range.InteriorColor = ColorLibrary.LanvoraDefaultInterior.CheckGreen;
            range.FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue;
        }

        public void FormatAllNamedChecks(StandardWorksheet standardWorksheet)
        {
            NamesManager namesManager = standardWorksheet.LanvoraWorkbook.NamesManager;
            // A worksheet with no entry among the names managers is left untouched.
            if (namesManager.WorksheetNamesManagers.ContainsKey(standardWorksheet.Worksheet.Name))
            {
                WorksheetNamesManager worksheetNamesManager = namesManager.WorksheetNamesManagers[standardWorksheet.Worksheet.Name];
                int firstWorkingRow = standardWorksheet.FirstWorkingRangeRowNumber;
                int lastRow = standardWorksheet.Worksheet.GetLastRowNumber(1, null);
                IRange? modelChecksRange = standardWorksheet.Worksheet.Workbook.GetRangeByName("MO_Checks_Bottom");
                // If the bottom checks name gives no range, both bounds are null, the lifted
                // comparisons below are false, and no row is skipped.
                var modelChecksTop = modelChecksRange?.Row;
                // Example: a range starting at row 300 and 5 rows tall covers rows 300 to 304.
                var modelChecksBottom = modelChecksRange?.Row + modelChecksRange?.RowsCount - 1;
                for (int i = firstWorkingRow; i <= lastRow; i++)
                {
                    // Only the Model skips this block; other sheets check every row.
                    if (standardWorksheet is Model && (i>= modelChecksTop && i <= modelChecksBottom))
                        continue;
                    var cell = standardWorksheet.Worksheet.GetCell(i, 1);
                    // Any name on the row whose identifier contains the checks marker qualifies.
                    if (worksheetNamesManager.GetAllNamesByRow(cell.Row).Any(n => n.Identifier.Contains("MO_Checks_")))
                    {
                        // The row is painted from column A to the last column number.
                        ApplyChecksFormatting(cell.Resize(1, standardWorksheet.GetLastColumnNumber(false)));
                    }
                }
            }
        }
    }
}
