using System;

namespace XlInterface
{
    public static class RangeExtensions
    {
        /// <summary>
        /// The part of the range inside the worksheet's used data range (from A1 to <paramref name="lastDataCell"/>,
        /// or to the worksheet's last data cell when it is null); null when they don't meet.
        /// </summary>
        public static IRange IntersectionWithUsedDataRange(this IRange range, IRange lastDataCell)
        {
            // The default comes from range.Worksheet, so a cell passed in is read only for its row
            // and column numbers.
            var last = lastDataCell ?? range.Worksheet.GetLastDataCell();
            // Example: a range starting at row 5 with 10 rows ends at row 14. If the last data
            // cell is in row 8, the result ends at row 8.
            var lastRow = Math.Min(range.Row + range.RowsCount - 1, last.Row);
            var lastColumn = Math.Min(range.Column + range.ColumnsCount - 1, last.Column);
            // A range that starts below or to the right of the last data cell ends before it
            // starts, so the result is null. The start corner is never moved.
            if (lastRow < range.Row || lastColumn < range.Column)
            {
                return null;
            }

            return range.Worksheet.GetRange(range.Row, range.Column, lastRow, lastColumn);
        }
    }
}
