/*
 * Supplies the LTM eligibility rules for worksheets that carry quarters, half years and fiscal
 * years side by side. Each check branches on whether the current period is a quarter or a half
 * year. Quarter checks read Item1 of the first-available-data-cells tuple, and half-year checks
 * read Item2. For other periods, the same-year and proximity checks return false, while the
 * sub-period count and eligibility checks return true. The quarter branches follow
 * QfyLtmEligibilityMetadataBuilder; the half-year branches use parallel thresholds scaled to two
 * periods a year. Zero tests compare each cell value's string form with "0", so blank cells never
 * count as zero.
 */
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.LtmMetadataBuilder
{
    public class QhfyLtmEligibilityMetadataBuilder : BaseLtmEligibilityMetadataBuilder
    {
        public QhfyLtmEligibilityMetadataBuilder(LanvoraWorkbook lanvoraWorkbook, ITimeSeriesUnitsFinder unitsFinder = null) : base(lanvoraWorkbook, unitsFinder)
        {
        }

        /// <summary>
        /// This method checks to see if sub periods are all zero but parent period is non-zero; Found in order to pass Bloomberg accuracy
        /// </summary>
        protected override bool SubPeriodsAreAllZeroButParentPeriodIsNonZero(Period currentPeriod, XlInterface.IRange cell)
        {
            if (currentPeriod.IsAnnual)
            {
                return false;
            }

            var quarterlyOrSemiannualPeriod = currentPeriod.ParentPeriod;
            var annualPeriod = currentPeriod.AnnualPeriod;

            // this accounts for both quarter constructs and sem annual constructs
            var allContainedPeriodsAreZero = quarterlyOrSemiannualPeriod.SubPeriods.All(p =>
                ((object)p.GetRowCell(cell.Row).Value)?.ToString() == "0");

            // this accounts for annual constructs
            var allPeriodsWithNestedLevelBelowCurrentOneAreZero = annualPeriod.ContainedPeriods.Where(p => p.NestedLevel == currentPeriod.NestedLevel).All(p => 
                ((object)p.GetRowCell(cell.Row).Value)?.ToString() == "0");

            // A blank parent or annual cell is not "0", so it counts as non-zero here.
            var quarterlyOrSemiAnnualPeriodIsZero = ((object)quarterlyOrSemiannualPeriod.GetRowCell(cell.Row).Value)?.ToString() == "0";
            var annualPeriodIsZero = ((object)annualPeriod.GetRowCell(cell.Row).Value)?.ToString() == "0";

            // Either clause alone makes the result true. For example, if both quarters under a
            // half year are 0 and the half year holds 12, the first clause holds. If every
            // same-level period in the year is 0 and the FY holds 40, the second clause holds. The
            // second clause's set includes the current period itself.
            return (allContainedPeriodsAreZero && !quarterlyOrSemiAnnualPeriodIsZero) ||
                   (allPeriodsWithNestedLevelBelowCurrentOneAreZero && !annualPeriodIsZero);
        }

        protected override bool HasEnoughNonBlankSubPeriods(Period currentPeriod, RowCategoryEntity rowEntity)
        {
            if (currentPeriod.IsQuarter)
            {
                // For quarters, fewer than three blank quarters in the year passes; for example,
                // Q1 and Q3 blank gives 2 and passes. For half years, at most one blank half
                // passes.
                return currentPeriod.AnnualPeriod.ContainedPeriods.Where(p => p.IsQuarter).Select(p => p.GetRowCell(rowEntity.RowNumber)).Count(c => c.IsEmpty()) < 3;
            }
            else if (currentPeriod.IsHalfYear)
            {
                return currentPeriod.AnnualPeriod.ContainedPeriods.Where(p => p.IsHalfYear).Select(p => p.GetRowCell(rowEntity.RowNumber)).Count(c => c.IsEmpty()) < 2;
            }

            // Annual periods pass this check.
            return true;
        }

        protected override bool CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(Period currentPeriod,
            (XlInterface.IRange, XlInterface.IRange) firstAvailableDataCells, StandardWorksheet standardWorksheet)
        {
            // A quarter is judged by the first quarter cell and a half year by the first half-year
            // cell. If that cell is null, or the period is neither a quarter nor a half year, the
            // result is false.
            if (currentPeriod.IsQuarter && firstAvailableDataCells.Item1 != null)
            {
                return standardWorksheet.ColumnManager.GetPeriodByColumnNumber(firstAvailableDataCells.Item1.Column).AnnualPeriod.Identifier == 
                       currentPeriod.AnnualPeriod.Identifier;
            }
            else if (currentPeriod.IsHalfYear && firstAvailableDataCells.Item2 != null)
            {
                return standardWorksheet.ColumnManager.GetPeriodByColumnNumber(firstAvailableDataCells.Item2.Column).AnnualPeriod.Identifier == 
                       currentPeriod.AnnualPeriod.Identifier;
            }

            return false;
        }

        protected override bool FirstAvailableNonFyCellIsTooCloseToMrfp(Period currentPeriod, (XlInterface.IRange, XlInterface.IRange) firstAvailableCells, int mrpColumnNumber)
        {
            // Quarters count as too close within two columns of the mrp column, half years within
            // one. With mrpColumnNumber 30, a quarter cell in column 28 gives true; a half-year
            // cell gives true in column 29 and false in column 28.
            if (currentPeriod.IsQuarter)
            {
                return firstAvailableCells.Item1 != null && firstAvailableCells.Item1.Column >= mrpColumnNumber - 2;
            }
            else if (currentPeriod.IsHalfYear)
            {
                return firstAvailableCells.Item2 != null && firstAvailableCells.Item2.Column >= mrpColumnNumber - 1;
            }

            return false;
        }

        protected override bool NonFyPeriodsAreEligible(XlInterface.IRange cell, (XlInterface.IRange, XlInterface.IRange) firstAvailableDataCells, RowCategoryEntity rowEntity, 
                                                        StandardWorksheet standardWorksheet, int headerRow, Period currentPeriod)
        {
            var firstAvailableQuarterCell = firstAvailableDataCells.Item1;
            var firstAvailableHalfYearCell = firstAvailableDataCells.Item2;

            if (currentPeriod.IsQuarter)
            {
                if (firstAvailableQuarterCell == null) // Sometimes there are no cells in the line item that have data points
                {
                    return false;
                }

                // The same tolerances as the quarterly builder apply: a Q1 start allows one other
                // blank quarter, while Q2 and Q3 starts allow none.
                if (RangeTools.IsQ1(firstAvailableQuarterCell, headerRow) && MoreThanXQuartersAreBlankInTheYearExceptSelf(firstAvailableQuarterCell,
                                                                                                                          1, standardWorksheet))
                {
                    return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
                }

                if (RangeTools.IsQ2(firstAvailableQuarterCell, headerRow) && MoreThanXQuartersAreBlankInTheYearExceptSelf(firstAvailableQuarterCell,
                                                                                                                          0, standardWorksheet))
                {
                    return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
                }

                if (RangeTools.IsQ3(firstAvailableQuarterCell, headerRow) && MoreThanXQuartersAreBlankInTheYearExceptSelf(firstAvailableQuarterCell,
                                                                                                                          0, standardWorksheet))
                {
                    return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
                }

                // when Q4 data is provided but nothing afterwards,
                // we assume missing data and mark as ineligible

                if (RangeTools.IsQ4(firstAvailableQuarterCell, headerRow))
                {
                    // The one exception to that ineligibility is a Q4 cell whose value equals the
                    // FY cell.
                    return RangeTools.IsQ4(cell, headerRow) && cell.HasSameValueAsFyCell(standardWorksheet);
                }
            }

            // A quarter not caught by the branches above reaches this test and, unless it is also
            // flagged as a half year, returns true at the end.
            if (currentPeriod.IsHalfYear)
            {
                if (firstAvailableHalfYearCell == null)
                {
                    return false;
                }

                if (RangeTools.IsH1(firstAvailableHalfYearCell, headerRow))
                {
                    // An H1 start is eligible if any one test holds: the cell three steps on via
                    // GetNextCell(3) holds data, the H1 cell equals its FY cell, or
                    // IsIntervalOrBlankEop is false for this cell's row category.
                    return !firstAvailableHalfYearCell.GetNextCell(3).IsEmpty() ||
                           firstAvailableHalfYearCell.HasSameValueAsFyCell(standardWorksheet) ||
                           !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
                }

                if (RangeTools.IsH2(firstAvailableHalfYearCell, headerRow))
                {
                    // When data begins at H2, only H2 cells whose value matches the FY cell are
                    // eligible.
                    return RangeTools.IsH2(cell, headerRow) && cell.HasSameValueAsFyCell(standardWorksheet);
                }
            }

            // Half years with no special start, and any other period, default to eligible.
            return true;
        }
    }
}
