using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace QuavaNix.ExtensionMethods
{
    public static class RangeExtensions
    {
        /// <summary>
        /// Return a list of defined names referring to the row, eg. MO_General_EBIT
        /// </summary>
        public static IEnumerable<string> GetAllRowNames(this IRange range)
        {
            // A multi-row range throws; the row is taken from range.Row.
            if (range.RowsCount > 1)
            {
                throw new ArgumentException("Range can only span over one row");
            }

            // The address is built from the whole row through column 1. Only names whose RefersTo
            // text is exactly "=" plus this address are returned.
            var rowAddress = range.Worksheet.GetCell(range.Row, 1).EntireRow.GetAddress(true, true, false, true);
            // Lazily evaluated, so names are read when the result is enumerated.
            return range.Workbook.GetNames().Where(n => n.RefersTo == "=" + rowAddress).Select(n => n.Identifier);
        }

        /// <summary>
        /// Assume range to be a single row
        /// Returns description (the text) on cell in same row, col A
        /// </summary>
        public static string GetColADescription(this IRange row)
        {
            if (row == null)
            {
                return null;
            }
            // Column A is read; an empty cell yields null.
            return row.ChangeColumns(1).Value?.ToString();
        }

        public static IRange GetRowBelow(this IRange row, int offset = 1)
        {
            // Zero is rejected as well as negatives, so the result is always a different row.
            if (offset <= 0)
            {
                throw new NotSupportedException("Please uset GetRowAbove method instead");
            }
            if (row == null)
            {
                return null;
            }
            // Absolute row number: row 5 with offset 2 gives row 7.
            return row.ChangeRows(row.Row + offset);
        }
    }
}
