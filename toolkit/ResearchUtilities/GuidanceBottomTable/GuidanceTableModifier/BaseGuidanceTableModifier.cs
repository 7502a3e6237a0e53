/*
 * Fills the report date, applicable period and is-latest rows of the guidance bottom tables.
 * Subclasses choose which table drives the others and how each column's period maps to the period
 * its guidance applies to. Initiate must run first: it picks the tables and, when the first table
 * exists, builds one PeriodEnds per historical working column of that table. Each entry collects
 * the guidance tab's update dates that fall strictly between the column's period end and its
 * applicable period end. FillInReportDate writes the earliest such date into each first-table cell
 * and links the remaining tables to it by formula; FillInApplicablePeriods and FillInIsLatest then
 * write formulas that build on those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using ResearchUtilities.GuidanceBottomTable.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using Castle.Core.Internal;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    /// <summary>
    /// One record per historical working column of the first table; once FillInFirstTableMap ends,
    /// QualifyingReportDates holds distinct dates sorted ascending.
    /// </summary>
    public class PeriodEnds
    {
        public IRange ReportDateCell { get; set; }
        public DateTime? CurrentPeriodEnd { get; set; }
        public DateTime? ApplicablePeriodEnd { get; set; }
        public Period ApplicablePeriod { get; set; }
        public List<DateTime> QualifyingReportDates { get; set; }
    }

    public abstract class BaseGuidanceTableModifier : IGuidanceTableModifier
    {
        private readonly LanvoraWorkbook _lanvoraWorkbook;
        protected readonly GuidanceTables _guidanceTables;
        private IGuidanceTable _firstTable;
        private List<IGuidanceTable> _remainingTables;
        /// <summary>
        /// Stays null until Initiate runs with an existing first table; FillInFirstTableReportDate
        /// treats null as not initiated.
        /// </summary>
        private List<PeriodEnds> FirstTablePeriodEnds;

        protected BaseGuidanceTableModifier(LanvoraWorkbook lanvoraWorkbook)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            _guidanceTables = new GuidanceTables(_lanvoraWorkbook);
        }

        protected abstract Period FindApplicablePeriodForQuarterTable(Period currentPeriod);

        protected abstract Period FindApplicablePeriodForHalfYearTable(Period currentPeriod);

        protected abstract IGuidanceTable GetFirstTable();
        protected abstract List<IGuidanceTable> GetRemainingTables();

        /// <summary>
        /// When the first table's range is missing, the map stays null, so FillInReportDate later
        /// throws while FillInApplicablePeriods still runs.
        /// </summary>
        public void Initiate()
        {
            _firstTable = GetFirstTable();
            _remainingTables = GetRemainingTables();

            if (!_firstTable.TableRangeExists())
                return;
            
            FillInFirstTableMap();
        }

        private void FillInFirstTableMap()
        {
            FirstTablePeriodEnds = new List<PeriodEnds>();
            // Period ends are read from this row in each period's own column.
            var periodEndRow = _lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_QEndDate").Row;

            foreach (var forecastCell in RangeTools
                .GetHistoricalWorkingRange(_firstTable.ReportDate, _lanvoraWorkbook.Model).GetCells())
            {
                var currentPeriod = _lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(forecastCell.Column);
                var applicablePeriod = FindApplicablePeriod(currentPeriod, _firstTable);
                var currentPeriodEnd = GetPeriodEnd(currentPeriod, periodEndRow);
                var applicablePeriodEnd = GetPeriodEnd(applicablePeriod, periodEndRow);

                var firstTablePeriodEnd = new PeriodEnds
                {
                    ReportDateCell = forecastCell,
                    CurrentPeriodEnd = currentPeriodEnd,
                    ApplicablePeriod = applicablePeriod,
                    ApplicablePeriodEnd = applicablePeriodEnd,
                    QualifyingReportDates = new List<DateTime>()
                };

                FirstTablePeriodEnds.Add(firstTablePeriodEnd);
            }

            // Scans GD_Update_Date from row 1 to the guidance tab's last row; empty or unparsable
            // cells give null and are skipped.
            foreach (var updateDateCell in _lanvoraWorkbook.Workbook.GetRangeByName("GD_Update_Date")
                .ChangeRows(1, _lanvoraWorkbook.Guidance.Worksheet.GetLastRowNumber(1, 0))
                .GetCells())
            {
                var updateDateEnd = GetPeriodEnd(updateDateCell);

                if (updateDateEnd != null)
                {
                    // Both bounds are strict, so an update date equal to either period end is
                    // excluded; if either end is null, the lifted comparisons are false and no
                    // date qualifies.
                    FirstTablePeriodEnds.Where(i =>
                            i.CurrentPeriodEnd < updateDateEnd && updateDateEnd < i.ApplicablePeriodEnd &&
                            !i.QualifyingReportDates.Contains(updateDateEnd.Value)).ToList()
                        .ForEach(i => { i.QualifyingReportDates.Add(updateDateEnd.Value); });
                }
            }

            foreach (var item in FirstTablePeriodEnds)
            {
                // Sorting makes First() in FillInFirstTableReportDate return the earliest
                // qualifying date.
                item.QualifyingReportDates = item.QualifyingReportDates.OrderBy(p => p).ToList();
            }

            return;
        }

        /// <summary>
        /// Identifiers containing Q1, Q2, H1 or Q3 map to their own AnnualPeriod, and those
        /// containing Q4, H2 or FY map to the next annual period. The same-year list is tested
        /// first with Contains; any other identifier throws.
        /// </summary>
        protected Period FindApplicablePeriodForFullYearTable(Period currentPeriod)
        {
            var itemsToFindApplicablePeriodSameYear =
                new[] {"Q1", "Q2", "H1", "Q3"};
            var itemsToFindApplicablePeriodNextYear =
                new[] {"Q4", "H2", "FY"};

            if (itemsToFindApplicablePeriodSameYear.Any(prefix => currentPeriod.Identifier.Contains(prefix)))
            {
                return currentPeriod.AnnualPeriod;
            }

            if (itemsToFindApplicablePeriodNextYear.Any(prefix => currentPeriod.Identifier.Contains(prefix)))
            {
                return currentPeriod.AnnualPeriod.GetNextConsecutiveAnnualPeriod();
            }

            throw new NotSupportedException(
                "Please make sure that the model has the current period identifiers");
        }

        public void FillInReportDate()
        {
            if (_firstTable == null)
            {
                throw new NotSupportedException($"Please call {nameof(Initiate)}() before calling {nameof(FillInReportDate)}()");
            }

            FillInFirstTableReportDate();

            LinkRemainingTablesToFirstTable(_remainingTables, _firstTable);
            return;
        }

        /// <summary>
        /// For each remaining table with an IsLatest row, covers the columns from the first
        /// report-date cell holding a value or formula through MrqColumnNumber. Each cell shows its
        /// column's applicable period unless the next column's is the same, in which case it is
        /// blank. Example: periods X, X, Y give blank, X, then Y compared with the following
        /// column.
        /// </summary>
        public void FillInIsLatest()
        {
            foreach (var remainingTable in _remainingTables)
            {
                if (_firstTable == null)
                {
                    throw new NotSupportedException($"Please call {nameof(Initiate)}() before calling {nameof(FillInReportDate)}()");
                }

                if (remainingTable.IsLatest != null)
                {
                    var firstCellWithValueCompare = RangeTools
                        .GetHistoricalWorkingRange(remainingTable.ReportDate, _lanvoraWorkbook.Model)
                        .GetCells().ToList().FirstOrDefault(c => (c.Value != null) || c.HasFormula);

                    if (firstCellWithValueCompare != null)
                    {
                        var isLatestCells = remainingTable.IsLatest.ChangeColumns(firstCellWithValueCompare.Column, _lanvoraWorkbook.Meta.MrqColumnNumber).GetCells();
                        foreach (var row in isLatestCells)
                        {
                            var column1 = row.ChangeRows(remainingTable.ApplicablePeriod.Row).GetAddress();
                            var column2 = row.ChangeRows(remainingTable.ApplicablePeriod.Row).GetNextCell(1).GetAddress();
                            row.Formula = "=IF(" + column1 + "=" + column2 + ",\"\"," + column1 + ")";
                        }
                    }

                }
            }
        }

        public List<PeriodEnds> GetFirstTablePeriodEnds()
        {
            return FirstTablePeriodEnds;
        }

        protected void FillInFirstTableReportDate()
        {
            if (FirstTablePeriodEnds == null)
            {
                throw new NotSupportedException($"Please call {nameof(Initiate)}() before calling {nameof(FillInReportDate)}()");
            }

            foreach (var periodEnd in FirstTablePeriodEnds)
            {
                // A column with no qualifying date gets its report-date cell cleared.
                if (periodEnd.QualifyingReportDates.IsNullOrEmpty())
                {
                    periodEnd.ReportDateCell.Value = null;
                    continue;
                }

                periodEnd.ReportDateCell.Value = periodEnd.QualifyingReportDates.First();
            }
        }


        /// <summary>
        /// The default row 4 applies only when the caller omits the row; FillInFirstTableMap always
        /// passes the named end-date row.
        /// </summary>
        private DateTime? GetPeriodEnd(Period period, int periodEndRow = 4)
        {
            return GetPeriodEnd(period.GetRowCell(periodEndRow));
        }

        private DateTime? GetPeriodEnd(IRange cell)
        {
            // A null Value becomes a null string, which fails TryParse and returns null; parsing
            // follows the current culture.
            var canParse = DateTime.TryParse(cell.Value?.ToString(), out var date);
            if (!canParse)
            {
                return null;
            }

            return date;
        }

        private void LinkRemainingTablesToFirstTable(List<IGuidanceTable> remainingTables, IGuidanceTable firstTable)
        {
            // Only first-table cells holding a value or formula are linked; the same column in
            // each remaining table's report-date row gets "=" plus that cell's address, so it
            // follows later changes.
            var firstTableReportCells = RangeTools.GetHistoricalWorkingRange(firstTable.ReportDate, _lanvoraWorkbook.Model)
                .GetCells().ToList().Where(c => (c.Value != null) || c.HasFormula).ToList();

            foreach (var remainingTable in remainingTables)
            {
                firstTableReportCells.ForEach(c =>
                    {
                        c.ChangeRows(remainingTable.ReportDate.Row).Formula = "=" + c.GetAddress();
                    }
                );
            }
        }

        public void FillInApplicablePeriods()
        {
            if (_firstTable == null)
            {
                throw new NotSupportedException($"Please call {nameof(Initiate)}() before calling {nameof(FillInReportDate)}()");
            }

            FillInApplicablePeriods(_guidanceTables.QuarterlyGuidanceTable);
            FillInApplicablePeriods(_guidanceTables.HalfYearGuidanceTable);
            FillInApplicablePeriods(_guidanceTables.AnnualGuidanceTable);
        }


        /// <summary>
        /// Columns before the first report-date cell with a value or formula are left untouched.
        /// Each later column's applicable-period row gets a formula pointing at the row-5 cell of
        /// its applicable period's column, or an empty formula when no address string comes back.
        /// </summary>
        public void FillInApplicablePeriods(IGuidanceTable table)
        {
            if (!table.TableRangeExists())
                return;
            
            List<IRange> historicalWorkingCells = RangeTools
                .GetHistoricalWorkingRange(table.ReportDate, _lanvoraWorkbook.Model)
                .GetCells().ToList();
            var firstCell = historicalWorkingCells.FirstOrDefault(c => (c.Value != null) || c.HasFormula);
            if (firstCell == null)
                return;

            foreach (var cell in historicalWorkingCells)
            {
                if (cell.Column < firstCell.Column)
                    continue;

                var period = _lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(cell.Column);
                var applicablePeriod = FindApplicablePeriod(period, table);
                cell.ChangeRows(table.ApplicablePeriod.Row).Formula =
                    applicablePeriod.GetRowCell(5).GetAddress(true) is string address ? "=" + address : "";
            }
        }

        private Period FindApplicablePeriod(Period currentPeriod, IGuidanceTable table)
        {
            Period applicablePeriod;
            // Any table name other than these three throws. A layout's subclass can throw for a
            // table kind it does not map, so that table must lack a range for
            // FillInApplicablePeriods to get past the early return.
            switch (table.TableName)
            {
                case "tb_Guidance_Q":
                    applicablePeriod = FindApplicablePeriodForQuarterTable(currentPeriod);
                    break;
                case "tb_Guidance_HY":
                    applicablePeriod = FindApplicablePeriodForHalfYearTable(currentPeriod);
                    break;
                case "tb_Guidance_FY":
                    applicablePeriod = FindApplicablePeriodForFullYearTable(currentPeriod);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return applicablePeriod;
        }
    }
}
