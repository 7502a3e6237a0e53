using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows;
using XlInterface;

namespace ResearchUtilities
{
    /// <summary>
    /// Ranges of a standard worksheet's working area: a row's historical, forecast or whole working range,
    /// the rows of a section, and the period type of a column.
    /// </summary>
    public static class RangeTools
    {
        /// <summary>The row's cells from the first working column to the last (and the scratchwork area when asked).</summary>
        public static IRange GetEntireWorkingRange(IRange row, StandardWorksheet standardWorksheet, bool includeScratchworkColumns = false)
        {
            // Only the row number is taken from the row; the columns come from the worksheet's
            // working range.
            return standardWorksheet.GetEntireWorkingRange(includeScratchworkColumns).ChangeRows(row.Row);
        }

        /// <summary>The row's cells from the first working column to the column of the most recent period.</summary>
        public static IRange GetHistoricalWorkingRange(this IRange row, StandardWorksheet standardWorksheet)
        {
            // Like GetEntireWorkingRange, only the row number is taken from the row.
            return standardWorksheet.GetHistoricalWorkingRange().ChangeRows(row.Row);
        }

        /// <summary>The row's cells from the column after the most recent period to the last working column.</summary>
        public static IRange GetForcastedWorkingRange(IRange row, StandardWorksheet standardWorksheet)
        {
            // With no historical cells, this falls back to the column before the first working
            // column, so the forecast range starts at the first working column. For example, first
            // working column 5 gives 4, and the range runs from 5 to the last column.
            var lastHistoricalColumn = standardWorksheet.GetHistoricalCells(row).LastOrDefault()?.Column
                                       ?? standardWorksheet.FirstWorkingColumnNumber - 1;
            return GetEntireWorkingRange(row, standardWorksheet).ChangeColumns(lastHistoricalColumn + 1, standardWorksheet.GetLastColumnNumber());
        }

        /// <summary>
        /// The row's latest historical cell that is expected to hold a value: in a QHFY model whose quarters are left blank,
        /// the latest half-year or year.
        /// </summary>
        public static IRange GetLatestHistoricalExpectedNonEmptyCell(IRange row, StandardWorksheet standardWorksheet, bool qPeriodsInQhfyAreEmpty)
        {
            // The flag has an effect only in a QHFY layout. In any other layout no cell is
            // skipped.
            var skipQuarters = qPeriodsInQhfyAreEmpty && standardWorksheet.ColumnManager.PeriodLayout == PeriodLayout.QHFY;
            // Cells are scanned newest first. A column with no period is not treated as a quarter.
            // Returns null when every historical cell is skipped or there are none.
            return standardWorksheet.GetHistoricalCells(row).Reverse()
                .FirstOrDefault(c => !(skipQuarters && (standardWorksheet.ColumnManager.GetPeriodByColumnNumber(c.Column)?.IsQuarter ?? false)));
        }

        /// <summary>
        /// The first forecast period that holds assumptions: in a QHFY model forecast in half-years, the first such half-year.
        /// </summary>
        public static Period GetFirstForecastedExpectedNonEmptyPeriod(StandardWorksheet standardWorksheet, bool forecastInHPeriodsInQhfy)
        {
            var skipQuarters = forecastInHPeriodsInQhfy && standardWorksheet.ColumnManager.PeriodLayout == PeriodLayout.QHFY;
            // Ordering by header column makes "first" the leftmost period, whatever order the
            // dictionary keys come in. Returns null when no assumption period qualifies.
            return standardWorksheet.ColumnManager.PeriodHeaders.Keys
                .Where(p => p.IsAssumptionPeriod && !(skipQuarters && p.IsQuarter))
                .OrderBy(p => standardWorksheet.ColumnManager.GetHeaderCellByPeriod(p).Column)
                .FirstOrDefault();
        }

        /// <summary>The number of the nearest section header row at or above the row; 1 when there is none.</summary>
        public static int FindPreviousSectionHeader(int row, StandardWorksheet standardWorksheet)
        {
            // The scan includes the row itself and stops at the first working row. Only the row of
            // the column-1 cell is tested.
            for (var r = row; r >= standardWorksheet.FirstWorkingRangeRowNumber; r--)
            {
                if (SectionHeaderRow.IsSectionHeaderRow(standardWorksheet.Worksheet.GetCell(r, 1).EntireRow, standardWorksheet))
                {
                    return r;
                }
            }

            // Row 1 is returned whether or not it is a header. Callers read its names like any
            // other header row.
            return 1;
        }

        /// <summary>The last row before the next section header below the section start row, or the last working row.</summary>
        public static int FindLastRowOfSectionOrEndOfWorksheet(int sectionStartRow, StandardWorksheet standardWorksheet)
        {
            var lastWorkingRow = standardWorksheet.GetLastWorkingRow().Row;
            // Starting one row below the start row keeps the section's own header from ending the
            // section.
            for (var r = sectionStartRow + 1; r <= lastWorkingRow; r++)
            {
                if (SectionHeaderRow.IsSectionHeaderRow(standardWorksheet.Worksheet.GetCell(r, 1).EntireRow, standardWorksheet))
                {
                    return r - 1;
                }
            }

            return lastWorkingRow;
        }

        /// <summary>The rows under the named section header, up to the next section; null when the name or the rows don't exist.</summary>
        public static IRange GetRowsInSection(string sectionHeaderName, LanvoraWorkbook lanvoraWorkbook)
        {
            var header = lanvoraWorkbook.Workbook.GetRangeByName(sectionHeaderName);
            var standardWorksheet = header == null ? null : lanvoraWorkbook.GetStandardWorksheetByRange(header);
            if (standardWorksheet == null)
            {
                return null;
            }

            var lastRow = FindLastRowOfSectionOrEndOfWorksheet(header.Row, standardWorksheet);
            // A header directly followed by another header, or sitting on the last working row,
            // has no rows and gives null rather than an inverted range. The range spans column 1
            // to the last column.
            return lastRow <= header.Row
                ? null
                : standardWorksheet.Worksheet.GetRange(header.Row + 1, 1, lastRow, standardWorksheet.GetLastColumnNumber());
        }

        /// <summary>The last blank row of the named section, or null.</summary>
        public static IRange FindLastBlankRowInSection(string sectionHeaderName, LanvoraWorkbook lanvoraWorkbook)
        {
            var rows = GetRowsInSection(sectionHeaderName, lanvoraWorkbook);
            if (rows == null)
            {
                return null;
            }

            var standardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(rows);
            return rows.EnumerableRows.LastOrDefault(r => BlankRow.IsBlankRow(r, standardWorksheet));
        }

        public static bool IsQ(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "Q");

        public static bool IsH(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "H");

        public static bool IsFy(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "FY");

        public static bool IsQ1(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "Q1");

        public static bool IsQ2(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "Q2");

        public static bool IsQ3(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "Q3");

        public static bool IsQ4(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "Q4");

        public static bool IsH1(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "H1");

        public static bool IsH2(this IRange cell, int headerRowNumber) => PeriodInHeaderStartsWith(cell, headerRowNumber, "H2");

        /// <summary>Whether the period string in the header row of the cell's column (e.g. "Q1-2020") starts with the prefix.</summary>
        private static bool PeriodInHeaderStartsWith(IRange cell, int headerRowNumber, string prefix)
        {
            // A null header value gives false. The match is case-sensitive and by prefix, so IsQ
            // accepts any header that starts with "Q", including "Q1"–"Q4", and IsH accepts "H1"
            // and "H2".
            return cell.Worksheet.GetCell(headerRowNumber, cell.Column).Value?.ToString().StartsWith(prefix) ?? false;
        }
    }
}
