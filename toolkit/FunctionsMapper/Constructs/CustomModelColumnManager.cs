/*
 * Reads the period header row of a worksheet and builds two lookups: column number to parsed
 * period, and period text to the columns that carry it. The constructor calls Reload at once, so
 * both maps are ready before any lookup. Later calls to Reload can switch to a different header
 * row and rebuild both maps. Each header cell goes to FullIdentifiedPeriod.TryParse first, then to
 * a bare-year check. The parsed periods let callers find the column for the same period one year
 * earlier or later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace FunctionsMapper.Constructs {
    public class CustomModelColumnManager {
        /// <summary>
        /// Computed once when the type loads: if the current year is Y, this covers Y-15 through
        /// Y+9, which is 25 years.
        /// </summary>
        private static readonly IEnumerable<int> AcceptableYears = Enumerable.Range(DateTime.Now.Year - 15, 25);
        private static readonly string           YearsRange      = string.Join("|", AcceptableYears);

        /// <summary>
        /// Anchored at both ends, so the whole cell text must be exactly one of those years, with
        /// no extra characters.
        /// </summary>
        private static readonly Regex YearRegex = new Regex($@"^(?:{YearsRange})$", RegexOptions.Compiled);

        private int             periodHeaderRow;
        private readonly IWorksheet worksheet;

        public CustomModelColumnManager(int periodHeaderRow, IWorksheet worksheet) {
            this.periodHeaderRow = periodHeaderRow;
            this.worksheet       = worksheet;
            Reload();
        }

        public Dictionary<string, List<int>>  LanvoraFormatPeriodToColumnsMap { get; private set; }
        public Dictionary<int, FullIdentifiedPeriod> ColumnToPeriodMap           { get; private set; }

        public FullIdentifiedPeriod GetPeriodByColumn(int column) {
            return ColumnToPeriodMap.TryGetValue(column, out FullIdentifiedPeriod res) ? res : null;
        }

        public void Reload(int? newPeriodHeaderRow = null) {
            if (newPeriodHeaderRow.HasValue) {
                this.periodHeaderRow = newPeriodHeaderRow.Value;
            }

            var columnToPeriodMap = new Dictionary<int, FullIdentifiedPeriod>();

            // Scans from column 1 to the last used column of the header row. Cells whose text
            // yields no period are left out of the map.
            for (int lastWSColumn = this.worksheet.GetLastColumnNumber(this.periodHeaderRow), col = 1; col <= lastWSColumn; col++) {
                IRange rangeOfPeriodCell = this.worksheet.GetCell(this.periodHeaderRow, col);

                FullIdentifiedPeriod period = this.GetPeriod(rangeOfPeriodCell.Value?.ToString());

                if (period != null) {
                    columnToPeriodMap.Add(col, period);
                }
            }

            // Both maps are replaced together from the same data. The grouping puts every column
            // that shares one LanvoraFormatPeriod into a single list.
            this.ColumnToPeriodMap = columnToPeriodMap;
            this.LanvoraFormatPeriodToColumnsMap = columnToPeriodMap.GroupBy(kvp => kvp.Value.LanvoraFormatPeriod)
                                                                     .ToDictionary(grp => grp.Key,
                                                                                   grp => grp.Select(kvp => kvp.Key).ToList());
        }

        private FullIdentifiedPeriod GetPeriod(string text) {
            if (string.IsNullOrEmpty(text)) {
                return null;
            }

            // A bare year is only the fallback. It is turned into an "FY" period, so a cell
            // reading a year in range becomes a fiscal-year period.
            if (FullIdentifiedPeriod.TryParse(text, out FullIdentifiedPeriod fip)) {
                return fip;
            }
            
            if (YearRegex.IsMatch(text)) {
                return new FullIdentifiedPeriod($"FY{text}");
            }

            return null;
        }
        

        /// <summary>
        /// Looks for a column whose period has the same Prefix and a Year one lower. It returns 0
        /// when the column has no period or nothing matches. Column 0 can't be a real match,
        /// because the scan starts at column 1. If several columns match, the first one enumerated
        /// wins.
        /// </summary>
        public int GetSamePeriodLastYearColumn(int currentColumn) {
            FullIdentifiedPeriod currentPeriod = this.GetPeriodByColumn(currentColumn);

            if (currentPeriod == null) {
                return 0;
            }

            int currentPeriodYear = currentPeriod.Year;
            string currentPeriodPrefix = currentPeriod.Prefix;

            return this.ColumnToPeriodMap.Where(kvp => kvp.Value.Prefix == currentPeriodPrefix && kvp.Value.Year == currentPeriodYear - 1).Select(kvp => kvp.Key).FirstOrDefault();
        }

        /// <summary>
        /// Same as GetSamePeriodLastYearColumn but for Year plus one, and it also returns 0 when
        /// nothing is found.
        /// </summary>
        public int GetSamePeriodNextYearColumn(int currentColumn) {
            FullIdentifiedPeriod currentPeriod = this.GetPeriodByColumn(currentColumn);

            if (currentPeriod == null) {
                return 0;
            }

            int currentPeriodYear = currentPeriod.Year;
            string currentPeriodPrefix = currentPeriod.Prefix;

            return this.ColumnToPeriodMap.Where(kvp => kvp.Value.Prefix == currentPeriodPrefix && kvp.Value.Year == currentPeriodYear + 1).Select(kvp => kvp.Key).FirstOrDefault();
        }
    }
}
