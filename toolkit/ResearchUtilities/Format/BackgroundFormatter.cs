/*
 * Paints the default background colour over a standard worksheet's used area plus one extra row
 * and column, skipping rows whose column A carries header colours. It also clears interior colour
 * from everything beyond that margin. FormatAllBackgrounds and
 * RemoveBackgroundColorOutsideUsedRange use the same extent, the last used row and column plus
 * one, so the margin painted by the first is kept by the second.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.Construct;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class BackgroundFormatter
    {
        /// <summary>
        /// Last row and last column an Excel sheet can hold, used as the far corner when clearing
        /// colour out to the sheet's edge.
        /// </summary>
        private const int MaxRowExcel = 1048576;
        private const int MaxColumnExcel = 16384;

        public void ApplyBackgroundFormatting(IRange range) => range.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;

        public void FormatAllBackgrounds(StandardWorksheet standardWorksheet)
        {
            int firstRow = 1;
            // The loop runs one row past the last used row, so the margin row below the data is
            // painted too.
            int lastRow = standardWorksheet.Worksheet.GetLastRowNumber() + 1;

            for (int rowNumber = firstRow; rowNumber <= lastRow; rowNumber++)
            {
                var cell = standardWorksheet.Worksheet.GetCell(rowNumber, 1);
                // Rows that start with a header cell keep their own colours, and only the margin
                // cell after the last column is painted.
                if (!ColumnAHasHeaderFormatting(cell))
                {
                    // Width is last column + 1, so with last column 5 the row is painted from
                    // column A through column F.
                    var defaultBackgroundUsedRange = cell.Resize(1, standardWorksheet.GetLastColumnNumber() + 1);
                    ApplyBackgroundFormatting(defaultBackgroundUsedRange);
                }
                else
                {
                    var cellInColumnAfterHeader = standardWorksheet.Worksheet.GetCell(cell.Row, standardWorksheet.GetLastColumnNumber() + 1);
                    ApplyBackgroundFormatting(cellInColumnAfterHeader);
                }
            }
        }

        private bool ColumnAHasHeaderFormatting(IRange columnACell)
        {
            // A match on either the header interior colour or the header font colour counts, and
            // colours are compared by ARGB value.
            return (columnACell.InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb() ||
                    columnACell.FontColor.ToArgb() == ColorLibrary.LanvoraDefaultFont.Header.ToArgb());
        }

        public static void RemoveBackgroundColorOutsideUsedRange(LanvoraWorksheet worksheet)
        {
            int startingRow;
            int startingColumn;

            // Other worksheets take their extent from named ranges, so both GD_Type and
            // GD_Update_Link must exist in the workbook. The row comes from the last row in the
            // GD_Type column and the column from GD_Update_Link.
            if (worksheet is StandardWorksheet standardWorksheet)
            {
                startingRow = standardWorksheet.Worksheet.GetLastRowNumber() + 1;
                startingColumn = standardWorksheet.GetLastColumnNumber() + 1;
            }
            else
            {
                var workbook = worksheet.LanvoraWorkbook.Workbook;
                var typeColumn = workbook.GetRangeByName("GD_Type")!.Column;
                startingRow = worksheet.Worksheet.GetLastRowNumber(typeColumn) + 1;
                startingColumn = workbook.GetRangeByName("GD_Update_Link")!.Column + 1;
            }

            // With last row 20 and last column 5, the starting row is 21 and the starting column
            // is 6. Rows 22 onward in columns 1–6 are cleared, and columns 7 onward are cleared in
            // every row, so row 21 and column 6 keep their colour.
            worksheet.Worksheet.GetRange(startingRow + 1, 1, MaxRowExcel, startingColumn).RemoveInteriorColor();
            worksheet.Worksheet.GetRange(1, startingColumn + 1, MaxRowExcel, MaxColumnExcel).RemoveInteriorColor();
        }
    }
}
