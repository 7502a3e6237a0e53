/*
 * Marks, for each interval or end-of-period row in the workbook, the historical cells that are
 * ineligible and returns one LtmTimeSeries per row listing those cells by period header. Build
 * first asks IdentifyRelevantRows to collect interval and EoP rows through a RowCategorizationTool
 * callback. Each collected row records its first and last non-empty cells after any transition
 * period. CreateLtmEligibleTimeSeriesList then walks each row's historical cells through an
 * ordered chain of checks. Some of those checks are abstract, so subclasses decide how quarter or
 * half-year sub-periods are judged. The header row and the "month" columns are read once in the
 * constructor and shared by all rows, while the first-available non-FY cell pair is per-row state
 * that the scan advances year by year.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using GardaNia;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.LtmMetadataBuilder
{
    /// <summary>
    /// Subclasses supply the five abstract checks at the end of the class; everything else,
    /// including check order and output shape, is fixed here.
    /// </summary>
    public abstract class BaseLtmEligibilityMetadataBuilder
    {
        private readonly LanvoraWorkbook _lanvoraWorkbook;
        private readonly ITimeSeriesUnitsFinder _timeSeriesUnitsFinder;
        private readonly int _headerRowNumber;
        /// <summary>
        /// The initializer is replaced in the constructor, so the list always holds the columns
        /// found by BuildIneligibleIntervalColumn.
        /// </summary>
        private List<int> _ineligibleIntervalColumn = new List<int>();

        /// <summary>
        /// Chooses whether GetFirstAvailableNonFyDataCellInNextYearRecursively keeps only quarter
        /// or only half-year periods of the next year.
        /// </summary>
        protected enum FadcType
        {
            FirstAvailableDataQuarter = 0,
            FirstAvailableDataHalfYear = 1
        }

        protected BaseLtmEligibilityMetadataBuilder(LanvoraWorkbook lanvoraWorkbook, ITimeSeriesUnitsFinder timeSeriesUnitsFinder)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            _timeSeriesUnitsFinder = timeSeriesUnitsFinder;
            // Period labels (FY, Q, H, transition "T") are read from this row; it is also the
            // source of the Period text in every ineligible data point.
            _headerRowNumber = _lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_ColumnHeader").Row;
            // Must run after _lanvoraWorkbook is assigned, because the scan reads the workbook's
            // named range and model.
            _ineligibleIntervalColumn = BuildIneligibleIntervalColumn();
        }

        /// <summary>
        /// Scans the company subtitle row from column 1 to the model's last column and keeps the
        /// columns of constant cells whose text contains "month" in any case, e.g. "3 Months
        /// Ended"; null cells count as no match through the ?? false.
        /// </summary>
        private List<int> BuildIneligibleIntervalColumn()
        {
            var lastColumn = _lanvoraWorkbook.Model.GetLastColumnNumber(false);

            return _lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_CompanySubtitle")
                .ChangeColumns(1, lastColumn)
                .GetEnumerableConstantCells()
                .Where(c => c.Value?.ToString().ToLowerInvariant().Contains("month") ?? false)
                .Select(c => c.Column)
                .ToList();
        }

        /// <summary>
        /// Interval rows are processed before EoP rows, so the result lists all interval series
        /// first.
        /// </summary>
        internal List<LtmTimeSeries> Build(BuildPolicy policy)
        {
            var (intervalRowEntities, eopRowEntities) = IdentifyRelevantRows(policy);

            var eligibleTimeSeriesList = new List<LtmTimeSeries>();
            eligibleTimeSeriesList.AddRange(CreateLtmEligibleTimeSeriesList(intervalRowEntities));
            eligibleTimeSeriesList.AddRange(CreateLtmEligibleTimeSeriesList(eopRowEntities));

            return eligibleTimeSeriesList;
        }

        /// <summary>
        /// For each row, every historical cell goes through the checks in order; each failing check
        /// adds a point and skips the rest, so a cell yields at most one ineligible data point.
        /// Annual cells that pass the first four checks are always eligible.
        /// </summary>
        internal List<LtmTimeSeries> CreateLtmEligibleTimeSeriesList(List<RowCategoryEntity> eligibleRowEntities)
        {
            var eligibleTimeSeriesList = new List<LtmTimeSeries>();
            // The MRQ column is passed to FirstAvailableNonFyCellIsTooCloseToMrfp as the most
            // recent period boundary.
            var mrfpColumnNumber = _lanvoraWorkbook.Meta.MrqColumnNumber;

            foreach (var eligibleRowEntity in eligibleRowEntities)
            {
                var ineligibleDataPoints = new List<LtmIneligibleDataPoint>();

                var firstAvailableDataCell = eligibleRowEntity.FirstAvailableDataCell;
                var currentRowWorkingRange = _lanvoraWorkbook.Workbook.GetRangeByName(eligibleRowEntity.RowName);
                var currentRowHistoricalRange = currentRowWorkingRange.GetHistoricalWorkingRange(_lanvoraWorkbook.GetStandardWorksheetByRange(firstAvailableDataCell));
                // Holds the first non-empty quarter and half-year cells at or after the row's
                // first available column; either may be null, and it is advanced when the scan
                // reaches an FY cell.
                var firstAvailableNonFyDataCell = GetFirstAvailableDataNonFyPeriod(currentRowHistoricalRange, _headerRowNumber, firstAvailableDataCell.Column);
                var standardWorksheet = _lanvoraWorkbook.GetStandardWorksheetByRange(firstAvailableDataCell);

                foreach (var cell in currentRowHistoricalRange.GetCells())
                {
                    // Check cell is within the first and last available data cells for the row
                    if (NotBetweenAvailableDataCells(cell, eligibleRowEntity.FirstAvailableDataCell, eligibleRowEntity.LastAvailableDataCell))
                    {
                        ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                        continue;
                    }

                    // Check for blank FY cells
                    if (IsBlankFyCell(cell, _headerRowNumber))
                    {
                        ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                        continue;
                    }

                    // Check for assumption cells
                    if (IsAssumptionCell(cell))
                    {
                        ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                        continue;
                    }

                    // Month-labelled columns are ineligible only for interval rows; EoP rows keep
                    // them.
                    if (IsInterval(eligibleRowEntity.RowCategory) && _ineligibleIntervalColumn.Contains(cell.Column))
                    {
                        ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                        continue;
                    }

                    // The period comes from the column manager of the worksheet that owns this
                    // cell, not the row's first cell.
                    var cellPeriod = _lanvoraWorkbook.GetStandardWorksheetByRange(cell).ColumnManager.GetPeriodByColumnNumber(cell.Column);

                    // QUARTER OR HALFYEAR CELL
                    if (!cellPeriod.IsAnnual)
                    {
                        // Current cell period check
                        if (SubPeriodsAreAllZeroButParentPeriodIsNonZero(cellPeriod, cell))
                        {
                            ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                            continue;
                        }

                        // First Available Cell Period check - FAC period is too close to MRFP
                        if (FirstAvailableNonFyCellIsTooCloseToMrfp(cellPeriod, firstAvailableNonFyDataCell, mrfpColumnNumber))
                        {
                            // Interval rows and blank EoP cells are marked ineligible here; a
                            // non-blank EoP cell stays eligible, and either way the remaining
                            // checks are skipped.
                            if (IsIntervalOrBlankEop(cell, eligibleRowEntity.RowCategory))
                            {
                                ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                            }
                            continue;
                        }

                        // Quarters or Half Year is also eligible within the year of the first qualifying period
                        if (CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(cellPeriod, firstAvailableNonFyDataCell, standardWorksheet))
                        {
                            // On an FY cell the tracked pair moves to the next year's first
                            // non-empty quarter and half-year cells, and the cell itself is not
                            // marked.
                            if (cell.IsFy(_headerRowNumber))
                            {
                                firstAvailableNonFyDataCell = UpdateFirstAvailableDataCells(cell, eligibleRowEntity.LastAvailableDataCell);
                                continue;
                            }

                            if (!NonFyPeriodsAreEligible(cell, firstAvailableNonFyDataCell, eligibleRowEntity, standardWorksheet, _headerRowNumber, cellPeriod))
                            {
                                ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                                continue;
                            }
                        }

                        // Different Year from the first available data
                        else if (!cellPeriod.IsAnnual)
                        {
                            // The later checks judge the whole year that contains this sub-period.
                            var annualCellPeriod = cellPeriod.AnnualPeriod;

                            // Annual period check -
                            // Check if it has enough number of sub period and the annual is not Blank
                            //   if no then tag the cell as ineligible
                            if (!HasEnoughNonBlankSubPeriods(cellPeriod, eligibleRowEntity) || !AnnualPeriodIsNotBlank(annualCellPeriod, eligibleRowEntity))
                            {
                                // When the year lacks sub-periods or an annual value, the year
                                // holding the last available cell, or a forecast year, loses only
                                // its blank cells; any other year loses every sub-period cell,
                                // filled or not.
                                if (AnnualPeriodContainsLADC(annualCellPeriod, eligibleRowEntity)|| AnnualPeriodIsForecast(annualCellPeriod))
                                {
                                    if (cell.IsEmpty())
                                    {
                                        ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                                    }
                                }
                                else
                                {
                                    ineligibleDataPoints.Add(CreateIneligibleDataPoint(_headerRowNumber, cell));
                                }
                            }
                        }
                    }
                }

                // Every collected row gets a series, even when nothing in it is ineligible.
                var timeSeries = CreateIntervalOrEopTimeSeries(eligibleRowEntity, ineligibleDataPoints);
                eligibleTimeSeriesList.Add(timeSeries);
            }

            return eligibleTimeSeriesList;
        }

        /// <summary>
        /// Assumption values are recognised solely by the workbook's assumption font colour.
        /// </summary>
        private bool IsAssumptionCell(IRange cell)
        {
            return cell.FontColor == ColorLibrary.LanvoraDefaultFont.AssumptionValue;
        }

        /// <summary>
        /// Both members are recomputed from the same FY cell, and the returned pair replaces the
        /// scan's tracked pair.
        /// </summary>
        private (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) UpdateFirstAvailableDataCells(IRange cell, IRange lastAvailableDataCell)
        {
            var firstAvailableDataQuarterCell =
                GetFirstAvailableNonFyDataCellInNextYearRecursively(cell, lastAvailableDataCell, FadcType.FirstAvailableDataQuarter);

            var firstAvailableDataHalfYearCell =
                GetFirstAvailableNonFyDataCellInNextYearRecursively(cell, lastAvailableDataCell, FadcType.FirstAvailableDataHalfYear);

            return (firstAvailableDataQuarterCell, firstAvailableDataHalfYearCell);
        }

        /// <summary>
        /// The last available cell's period is resolved through the annual period's own column
        /// manager and compared by year only.
        /// </summary>
        private bool AnnualPeriodContainsLADC(Period annualPeriod, RowCategoryEntity rowEntity)
        {
            var lastAvailableCellPeriod = annualPeriod.ColumnManager.GetPeriodByColumnNumber(rowEntity.LastAvailableDataCell.Column);

            return annualPeriod.Year == lastAvailableCellPeriod.Year;
        }

        private bool AnnualPeriodIsForecast(Period annualPeriod)
        {
            return annualPeriod.IsForecastPeriod;
        }

        private bool AnnualPeriodIsNotBlank(Period annualPeriod, RowCategoryEntity rowEntity)
        {
            return !annualPeriod.GetRowCell(rowEntity.RowNumber).IsEmpty();
        }

        /// <summary>
        /// A non-blank EoP cell returns false, so only interval rows and empty EoP cells are
        /// treated as ineligible.
        /// </summary>
        protected static bool IsIntervalOrBlankEop(IRange cell, string rowCategory)
        {
            return IsInterval(rowCategory) || (IsEop(rowCategory) && cell.IsEmpty());
        }

        private static bool IsInterval(string rowCategory)
        {
            return rowCategory == "IsIntervalOverTimePeriod";
        }

        private static bool IsEop(string rowCategory)
        {
            return rowCategory == "IsPointInTimeEoP";
        }

        private static bool IsIntervalOrEop(string rowCategory)
        {
            return IsInterval(rowCategory) || IsEop(rowCategory);
        }

        /// <summary>
        /// FirstOrDefault yields null when no filled quarter or half-year exists, which is why the
        /// subclass checks test for null first.
        /// </summary>
        protected (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) GetFirstAvailableDataNonFyPeriod(IRange currentRowHistoricalRange, int headerRowNumber, int fadcColumn)
        {
            var firstAvailableDataQuarterCell = currentRowHistoricalRange.GetCells().FirstOrDefault(c => c.Column >= fadcColumn && c.IsQ(headerRowNumber) && !c.IsEmpty());
            var firstAvailableDataHalfYearCell = currentRowHistoricalRange.GetCells().FirstOrDefault(c => c.Column >= fadcColumn && c.IsH(headerRowNumber) && !c.IsEmpty());

            return (firstAvailableDataQuarterCell, firstAvailableDataHalfYearCell);
        }

        /// <summary>
        /// Moves year by year from annualCell, returning the first non-empty quarter or half-year
        /// cell of the following year. Example: from FY2019 with all FY2020 quarters empty, it
        /// recurses from FY2020's annual cell and may return FY2021's first filled quarter.
        /// </summary>
        protected IRange GetFirstAvailableNonFyDataCellInNextYearRecursively(IRange annualCell, IRange lastAvailableDataCell, FadcType fadcType)
        {
            // Stops once the last available column is reached and returns the annual cell itself,
            // so the result may be an FY cell rather than a sub-period.
            if (annualCell.Column >= lastAvailableDataCell.Column)
            {
                return annualCell;
            }

            var nextYearAnnualPeriod = _lanvoraWorkbook.GetStandardWorksheetByRange(annualCell).ColumnManager
                .GetPeriodByColumnNumber(annualCell.Column).GetNextAnnualPeriod();

            var periods = nextYearAnnualPeriod.ContainedPeriods;

            switch (fadcType)
            {
                case FadcType.FirstAvailableDataQuarter:
                    periods = periods.Where(p => p.IsQuarter).ToList();
                    break;
                case FadcType.FirstAvailableDataHalfYear:
                    periods = periods.Where(p => p.IsHalfYear).ToList();
                    break;
            }

            // Reads the sub-period cells on the row of the last available cell, which is the row
            // being scanned.
            var nextCell = periods.Select(p => p.GetRowCell(lastAvailableDataCell.Row)).FirstOrDefault(c => !c.IsEmpty());

            // No filled sub-period in that year, so the search continues from the next year's
            // annual cell.
            if (nextCell == null)
            {
                var nextAnnualCell = nextYearAnnualPeriod.GetRowCell(annualCell.Row);
                nextCell = GetFirstAvailableNonFyDataCellInNextYearRecursively(nextAnnualCell, lastAvailableDataCell, fadcType);
            }

            return nextCell;
        }

        /// <summary>
        /// TimeAssociation is "interval" only for interval rows; any other category becomes "eop".
        /// An empty ineligible list is stored as null.
        /// </summary>
        private static LtmTimeSeries CreateIntervalOrEopTimeSeries(RowCategoryEntity eligibleRow, List<LtmIneligibleDataPoint> ineligibleDataPoints)
        {
            return new LtmTimeSeries
            {
                RowName = eligibleRow.RowName,
                RowMetaData = new RowMetaData
                {
                    TimeAssociation = (eligibleRow.RowCategory == "IsIntervalOverTimePeriod") ? "interval" : "eop"
                },
                IneligibleDataPoints = ineligibleDataPoints.Count == 0 ? null : ineligibleDataPoints
            };
        }

        /// <summary>
        /// The data point is identified by the header text above the cell's column.
        /// </summary>
        private static LtmIneligibleDataPoint CreateIneligibleDataPoint(int headerRow, IRange cell)
        {
            return new LtmIneligibleDataPoint
            {
                Period = cell.ChangeRows(headerRow).Value.ToString(),
                LtmCellData = new LtmCellData
                {
                    Eligibility = false
                }
            };
        }

        /// <summary>
        /// Both bounds are inclusive, so the first and last available cells themselves pass.
        /// </summary>
        private bool NotBetweenAvailableDataCells(IRange cell, IRange firstAvailableDataCell,
            IRange lastAvailableDataCell)
        {
            return cell.Column < firstAvailableDataCell.Column || cell.Column > lastAvailableDataCell.Column;
        }

        /// <summary>
        /// The callback runs once per categorised row and adds only interval or EoP rows that still
        /// have a non-empty cell after the last transition period; rows with none are dropped.
        /// </summary>
        internal (List<RowCategoryEntity>, List<RowCategoryEntity>) IdentifyRelevantRows(BuildPolicy buildPolicy)
        {
            var intervalRowEntities = new List<RowCategoryEntity>();
            var eopRowEntities = new List<RowCategoryEntity>();

            var rowCategorizationTool = new RowCategorizationTool(
                _lanvoraWorkbook,
                (row, rowType) =>
                {
                    if (IsIntervalOrEop(rowType))
                    {
                        var historicalRangeAfterTransitionPeriod = GetHistoricalRangeAfterTransitionPeriod(row);
                        var dataCells = historicalRangeAfterTransitionPeriod.GetCells().Where(c => !c.IsEmpty()).ToList();

                        if (!dataCells.Any())
                        {
                            return;
                        }

                        // First and last available cells are the first and last non-empty cells in
                        // that trimmed range, and the row is named by its first Z row name.
                        var rowCategoryEntity = new RowCategoryEntity
                        {
                            WorkbookName = row.Workbook.Name,
                            WorkSheetName = row.Worksheet.Name,
                            RowCategory = rowType,
                            RowName = row.GetZRowNames().First(),
                            FirstAvailableDataCell = dataCells.First(),
                            LastAvailableDataCell = dataCells.Last(),
                            RowNumber = row.Row,
                        };

                        if (IsInterval(rowType))
                        {
                            intervalRowEntities.Add(rowCategoryEntity);
                        }
                        else
                        {
                            eopRowEntities.Add(rowCategoryEntity);
                        }
                    }
                },
                _timeSeriesUnitsFinder);

            // The two lists are filled only while Categorize invokes the callback, so they are
            // empty before this call.
            rowCategorizationTool.Categorize(buildPolicy);

            return (intervalRowEntities, eopRowEntities);
        }

        /// <summary>
        /// Drops the columns up to and including the last transition period. Example: "T" headers
        /// in columns 5 and 7 of a 3–20 range leave columns 8–20.
        /// </summary>
        private IRange GetHistoricalRangeAfterTransitionPeriod(IRange row)
        {
            var standardWorksheet = _lanvoraWorkbook.GetStandardWorksheetByRange(row);
            var historicalCells = RangeTools.GetHistoricalWorkingRange(row, standardWorksheet);

            if (!HasTransitionPeriod(historicalCells, out var lastTransitionPeriodColumn))
            {
                return historicalCells;
            }

            var lastColumn = historicalCells.GetCells().Last().Column;

            return historicalCells.ChangeColumns(lastTransitionPeriodColumn + 1, lastColumn);
        }

        /// <summary>
        /// A transition header is any header whose text contains an uppercase "T"; when none is
        /// found the out value is 0.
        /// </summary>
        internal bool HasTransitionPeriod(IRange historicalCells, out int lastTransitionPeriodColumn)
        {
            var headerRow = _lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_ColumnHeader").Row;

            var periodHeaders = historicalCells.ChangeRows(headerRow).GetCells().ToList();

            if (periodHeaders.Any(c => c.Value.ToString().Contains("T")))
            {
                lastTransitionPeriodColumn = periodHeaders.Last(c => c.Value.ToString().Contains("T")).Column;
                return true;
            }

            lastTransitionPeriodColumn = 0;
            return false;
        }

        /// <summary>
        /// Counts empty quarters of the same year other than the current one and compares strictly
        /// with threshold. Example: threshold 0 is true when any other quarter is blank, and
        /// threshold 1 needs at least two.
        /// </summary>
        protected bool MoreThanXQuartersAreBlankInTheYearExceptSelf(IRange currentQuarter, int threshold, StandardWorksheet standardWorksheet)
        {
            var quarters = standardWorksheet.ColumnManager.GetPeriodByColumnNumber(currentQuarter.Column)
                .AnnualPeriod
                .ContainedPeriods
                .Where(p => p.IsQuarter)
                .Select(p => p.GetRowCell(currentQuarter.Row));

            return quarters
                .Where(c => c.Column != currentQuarter.Column)
                .Count(c => c.IsEmpty()) > threshold;
        }

        /// <summary>
        /// Only FY columns count here; blank quarter or half-year cells are left to later checks.
        /// </summary>
        private bool IsBlankFyCell(IRange cell, int headerRowNumber)
        {
            return cell.IsFy(headerRowNumber) && cell.IsEmpty();
        }

        /// <summary>
        /// Called for every non-annual cell that passed the earlier checks; true marks the cell
        /// ineligible.
        /// </summary>
        protected abstract bool SubPeriodsAreAllZeroButParentPeriodIsNonZero(Period currentPeriod, IRange cell);
        /// <summary>
        /// Combined with AnnualPeriodIsNotBlank for years other than the first non-FY year; false
        /// sends the cell to the last-available/forecast test.
        /// </summary>
        protected abstract bool HasEnoughNonBlankSubPeriods(Period currentPeriod, RowCategoryEntity rowEntity);
        /// <summary>
        /// Called only for non-FY cells in the same year as the tracked first non-FY cell; false
        /// marks the cell ineligible.
        /// </summary>
        protected abstract bool NonFyPeriodsAreEligible(IRange cell, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, RowCategoryEntity rowEntity, StandardWorksheet standardWorksheet, int headerRow, Period currentPeriod);
        /// <summary>
        /// Decides whether the cell is judged by NonFyPeriodsAreEligible or by the whole-year
        /// checks.
        /// </summary>
        protected abstract bool CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, StandardWorksheet standardWorksheet);
        /// <summary>
        /// Receives the MRQ column; true ends the cell's checks after the interval or blank-EoP
        /// test.
        /// </summary>
        protected abstract bool FirstAvailableNonFyCellIsTooCloseToMrfp(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableCells, int mrpColumnNumber);
    }
}
