/*
 * Turns a cell into a readable string for display. For a formula, each same-sheet cell reference
 * is replaced by the referenced cells' values, each tagged with its period or column number. A
 * plain value is shown as text, or as "Blank" when empty. References qualified by a worksheet name
 * are left as written. Edits are made in place on a StringBuilder, and a running offset maps
 * positions in the original formula onto the growing text.
 */
using System.Linq;
using System.Text;
using XlInterface;

namespace ToolkitUtilities
{
    public static class CellFormulaPrettyPrinter
    {
        public static string BuildCellPrettyPrint(IRange cell, QuavaNix.LanvoraWorkbook workbook)
        {
            if (cell.HasFormula)
            {
                return BuildFormulaStringWithRowNames(cell.Formula?.ToString(), cell.Worksheet, workbook);
            }
            else
            {
                if (cell.Value == null)
                {
                    return "Blank";
                }
                return cell.Value.ToString();
            }
        }

        public static string BuildFormulaStringWithRowNames(string formula, IWorksheet worksheet, QuavaNix.LanvoraWorkbook workbook)
        {
            // A null formula passes straight through as null.
            if (formula == null)
            {
                return formula;
            }

            var workbookFormula = new StringBuilder(formula);
            var offset = 0;

            // Need to match specific cell addresses/ranges, not those preceded by a worksheet name, such as Sheet1!
            var cellReferences = AddressParser.GetInternalCellRangeReferences(formula);

            // Find internal references and replace them with text by index location
            foreach (System.Text.RegularExpressions.Match cellMatch in cellReferences)
            {
                // Matches that carry a sheet qualifier are kept verbatim, because only the
                // formula's own worksheet is looked up.
                var worksheetNameMatches = AddressParser.GetWorksheetNameMatches(cellMatch.Value);
                if (worksheetNameMatches.Any())
                {
                    continue;
                }

                var cellAddressList = AddressParser.GetCellAddresses(cellMatch.Value);
                foreach (var cellAddress in cellAddressList)
                {
                    var cellRange = worksheet.GetRange(cellAddress.Value);
                    var allCells = cellRange.ChangeColumns(1);

                    var cellContentsBuilder = new StringBuilder();
                    foreach (var cell in allCells.GetCells())
                    {
                        // Cells with no value are left out of the list entirely.
                        var cellContents = cell.Value?.ToString();
                        if (cellContents != null)
                        {
                            // Each entry reads "value (label),\n  ", where the label comes from
                            // the whole address rather than from the individual cell.
                            cellContentsBuilder.AppendFormat("{0} ({1}),\n  ",
                                                             cellContents,
                                                             GetColumnIdentifier(cellAddress.Value, worksheet, workbook)
                            );
                        }
                    }

                    // If no cell in the range had a value, the address stays unchanged in the
                    // formula and the offset is untouched.
                    if (cellContentsBuilder.Length != 0)
                    {
                        // Drops the trailing ",\n  " separator, which is exactly four characters
                        // long.
                        cellContentsBuilder = cellContentsBuilder.Remove(cellContentsBuilder.Length - 4, 4);
                        var replacement = cellContentsBuilder.ToString();
                        // cellAddress.Index is relative to the match text, so the match index and
                        // the offset are added to it. For example, in "=A1+B1", replacing A1 with
                        // "Sales (Q1)" (10 characters) adds 8 to the offset, so B1, at original
                        // index 4, is edited at index 12. This relies on matches arriving left to
                        // right.
                        workbookFormula = workbookFormula.Replace(cellAddress.Value,
                                                                  replacement,
                                                                  cellMatch.Index + cellAddress.Index + offset,
                                                                  cellAddress.Length
                        );
                        offset += replacement.Length - cellAddress.Length;
                    }
                }
            }

            return workbookFormula.ToString();
        }

        private static string GetColumnIdentifier(string cellAddress, IWorksheet worksheet, QuavaNix.LanvoraWorkbook workbook)
        {
            var cell = worksheet.GetRange(cellAddress);
            // The null-conditional means that a worksheet with no column manager, or a column
            // without a period, falls back to the plain column number.
            var period = workbook.GetColumnManagerByWorksheet(worksheet.Name)?.GetPeriodByColumnNumber(cell.Column);
            return period != null ? period.ToString() : cell.Column.ToString();
        }
    }
}
