/*
 * Gives header styling to section header rows of a worksheet. FormatAllHeaders walks column A from
 * the first working row to the last filled row in that column. It paints a row from column A to
 * the last column when workbook names mark the row as a section or column A already has header
 * colouring. On the Model and Summary Page sheets, an unnamed row whose column A holds the check
 * caption is given a section name as a side effect, so later runs find it by name.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class HeaderRowFormatter
    {
        public void ApplyHeaderFormatting(IRange range)
        {
            // Fill and font are set together, so ColumnAHasHeaderFormatting matches the row on any
            // later run.
            range.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            range.FontColor = ColorLibrary.LanvoraDefaultFont.Header;
        }

        public void FormatAllHeaders(StandardWorksheet standardWorksheet)
        {
            int firstWorkingRow = standardWorksheet.FirstWorkingRangeRowNumber;
            // The last row is measured in column A only.
            int lastRow = standardWorksheet.Worksheet.GetLastRowNumber(column: 1);
            for (int i = firstWorkingRow; i <= lastRow; i++)
            {
                var cell = standardWorksheet.Worksheet.GetCell(i, 1);
                // The names test runs first and may add a workbook name before the colour test is
                // reached.
                if (IsSectionHeaderRow(cell,standardWorksheet)||ColumnAHasHeaderFormatting(cell))
                {
                    // Resize keeps column A as the left edge and widens to the last column number.
                    ApplyHeaderFormatting(cell.Resize(1, standardWorksheet.GetLastColumnNumber(false)));
                }
            }
        }

        private bool IsSectionHeaderRow(IRange range, StandardWorksheet standardWorksheet)
        {
            NamesManager namesManager = standardWorksheet.LanvoraWorkbook.NamesManager;
            // Only the Model and Summary Page sheets are judged by names; any other sheet returns
            // false and relies on its column A colouring.
            if (range.Worksheet.Name == "Model")
            {
                // A row with no names yields an empty list instead of null, so the count check
                // covers both cases.
                List<IName> modelNamesManager = namesManager.ModelNamesManager.GetRowNamesByRow(range.Row)?.OtherNames ?? new List<IName>();
                if (modelNamesManager.Count == 0 )
                {
                    if (IsCheckRowInModel(range))
                    {
                        // The names are reloaded after IsCheckRowInModel has named the row, so
                        // lookups for later rows include the new name.
                        namesManager.Reload();
                        return true;
                    }
                    else
                        return false;
                }
                // Any name containing the section marker anywhere in its identifier counts.
                return modelNamesManager.Any(n => n.Identifier.Contains("MO_Section_"));
            }
            if (range.Worksheet.Name == "Summary Page")
            {
                var namesByRow = namesManager.SummaryPageNamesManager.GetAllNamesByRow(range.Row);
                // No names on the row means the caption in column A decides.
                if (namesByRow.Count == 0)
                {
                    return IsCheckRowInSP(range);
                }
                else
                    return namesByRow.Any(n => n.Identifier.Contains("SP_Section_"));
            }
            return false;
        }

        private bool IsCheckRowInModel(IRange columnACell)
        {
            if (columnACell.Worksheet.Name == "Model")
            {
                // The value is trimmed and compared case-sensitively to the exact caption.
                if (columnACell.Value?.ToString()?.Trim() == "Model Checks")
                {
                    // Naming the entire row at workbook scope makes the names test recognise it as
                    // a section on later calls.
                    columnACell.EntireRow.AddNameToWorkbookScope("MO_Section_ModelChecks", true);
                    return true;
                }
            }
            return false;
        }
        private bool IsCheckRowInSP(IRange columnACell)
        {
            if (columnACell.Worksheet.Name == "Summary Page")
            {
                if (columnACell.Value?.ToString()?.Trim() == "Check")
                {
                    columnACell.EntireRow.AddNameToWorkbookScope("SP_Section_Checks", true);
                    return true;
                }
            }
            return false;
        }

        private bool ColumnAHasHeaderFormatting(IRange columnACell)
        {
            // Either the header fill or the header font colour is enough; comparing ARGB values
            // ignores colour names.
            return columnACell.InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb()
                || columnACell.FontColor.ToArgb() == ColorLibrary.LanvoraDefaultFont.Header.ToArgb();
        }
    }
}
