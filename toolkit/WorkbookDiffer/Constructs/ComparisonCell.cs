/*
 * Bundles one cell diff with the matching cell from the new workbook. At construction it copies
 * the modified cell, its column and a numeric reading of its value out of the diff.
 */
using WorkbookDiffer.Constructs.WorkbookDifferCells;
using WorkbookDiffer.Constructs.CellModifications;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using System.Diagnostics.CodeAnalysis;

namespace WorkbookDiffer.Constructs
{
    public class ComparisonCell
    {
        public CellDiff Mod { get; }

        public IRange CustomCell { get; }

        public IRange NewCell { get; }

        public Column Column { get; }

        public double CustomCellValue { get; }

        public ComparisonCell(CellDiff mod, IRange newCell)
        {
            Mod = mod;
            NewCell = newCell;

            CustomCell = mod.ModifiedCell.Cell;
            Column = mod.Column;
            // When the cell or its value is null, or the text is not a number, TryParse fails and
            // leaves the value at 0, so non-numeric cells read as 0.
            double.TryParse(mod.ModifiedCell.Cell?.Value?.ToString(), out var value);
            CustomCellValue = value;
        }
    }
}
