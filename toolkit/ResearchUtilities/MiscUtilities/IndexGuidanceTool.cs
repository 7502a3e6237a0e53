/*
 * Writes a descending index into the guidance sheet's GD_Index column and colors that column.
 */
using GardaNia;
using QuavaNix;
using ResearchUtilities.Operations.Constructs;

namespace ResearchUtilities.MiscUtilities
{
    public class IndexGuidanceTool
    {
        public OpResult Run(LanvoraWorkbook lanvoraWorkbook)
        {
            var headerRow = lanvoraWorkbook.Workbook.GetRangeByName("GD_Header_Column").Row + 1;
            var indexColumn = lanvoraWorkbook.Workbook.GetRangeByName("GD_Index").Column;
            // The range starts on the row below GD_Header_Column and ends one past the last row
            // number reported for the GD_Type column.
            var lastRow = lanvoraWorkbook.Guidance.Worksheet.GetLastRowNumber(lanvoraWorkbook.Workbook.GetRangeByName("GD_Type").Column) + 1;

            var range = lanvoraWorkbook.Guidance.Worksheet.GetRange(headerRow, indexColumn, lastRow, indexColumn);
            // The first cell yielded gets CountCells - 1 and each next cell one less, so 4 cells
            // get 3, 2, 1 and 0.
            var indexValue = range.CountCells - 1;
            range.FontColor = ColorLibrary.LanvoraDefaultFont.LowContrastFont;
            range.InteriorColor = ColorLibrary.LanvoraDefaultFont.Header;
            foreach (var cell in range.GetCells())
            {
                cell.Value = indexValue;
                indexValue--;
            }

            return new OpResult(true);
        }
    }
}
