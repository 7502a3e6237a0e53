/*
 * Sets the default-value font colour on every blank cell in the rectangle from A1 to the
 * worksheet's last data cell, and leaves non-blank cells untouched.
 */
using GardaNia;
using QuavaNix.Construct;
using System.Drawing;
using System.Linq;

namespace ResearchUtilities.Format
{
    public class BlankCellFormatter
    {
        public static Color BlankCellFontColor => ColorLibrary.LanvoraDefaultFont.DefaultValue;

        public void FormatAllBlankCells(StandardWorksheet standardWorksheet)
        {
            var lastCell = standardWorksheet.Worksheet.GetLastDataCell();
            var allRangeUsed = standardWorksheet.Worksheet.GetRange(1, 1, lastCell.Row, lastCell.Column);
            var allEmptyCells = allRangeUsed.GetEnumerableBlankCells();
            // The blank cells are collected into a list before any font colour is written.
            allEmptyCells.ToList().ForEach(c => c.FontColor = BlankCellFontColor);
        }
    }
}
