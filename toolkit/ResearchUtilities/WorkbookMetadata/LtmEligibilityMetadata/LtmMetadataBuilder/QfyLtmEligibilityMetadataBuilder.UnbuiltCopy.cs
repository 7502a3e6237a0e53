/*
 * Supplies the quarterly rules for the LTM eligibility checks that
 * BaseLtmEligibilityMetadataBuilder calls through its protected overrides, one period cell of a
 * row at a time. Of the first-available-data-cells tuple, only Item1, the first quarter cell
 * holding data, is read; Item2 plays no part here. The checks share the worksheet's column
 * manager, the column positions and the period tree: ParentPeriod, SubPeriods, AnnualPeriod and
 * ContainedPeriods.
 */
using System;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.LtmMetadataBuilder
{
    public class QfyLtmEligibilityMetadataBuilder : BaseLtmEligibilityMetadataBuilder
    {
        public QfyLtmEligibilityMetadataBuilder(LanvoraWorkbook lanvoraWorkbook, ITimeSeriesUnitsFinder timeSeriesUnitsFinder = null) : base(lanvoraWorkbook, timeSeriesUnitsFinder)
        {
        }

        protected override bool CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(
            Period currentPeriod, (XlInterface.IRange, XlInterface.IRange) firstAvailableDataCells, StandardWorksheet standardWorksheet)
        {
            // The result is true only when a first quarter cell exists and its column maps to the
            // same fiscal-year identifier as the current period. A null cell gives false.
            return firstAvailableDataCells.Item1 != null &&
                    standardWorksheet.ColumnManager.GetPeriodByColumnNumber(firstAvailableDataCells.Item1.Column).AnnualPeriod.Identifier ==
                    currentPeriod.AnnualPeriod.Identifier;
        }

        protected override bool FirstAvailableNonFyCellIsTooCloseToMrfp(Period currentPeriod, 
            (XlInterface.IRange, XlInterface.IRange) firstAvailableCells, int mrpColumnNumber)
        {
            // "Too close" means within two columns of the mrp column. For example, with
            // mrpColumnNumber 20, a first quarter cell in column 18 or later gives true, and one
            // in column 17 gives false.
            return firstAvailableCells.Item1 != null && firstAvailableCells.Item1.Column >= mrpColumnNumber - 2;
        }

        protected override bool SubPeriodsAreAllZeroButParentPeriodIsNonZero(Period currentPeriod, XlInterface.IRange cell)
        {
            // Annual periods have no parent period to compare against.
            if (currentPeriod.IsAnnual)
            {
                return false;
            }

            var quarterlyOrSemiannualPeriod = currentPeriod.ParentPeriod;
            // Values are compared by their string form, and a double 0.0 formats as "0". A blank
            // cell has a null value and never counts as zero. So sub-periods of 0,0,0 with a
            // parent of 5 give true, and so does a blank parent.
            var allContainedPeriodsAreZero = currentPeriod.ParentPeriod.SubPeriods.All(p => ((object)p.GetRowCell(cell.Row).Value)?.ToString() == "0");
            var quarterlyOrSemiAnnualPeriodIsZero = ((object)quarterlyOrSemiannualPeriod.GetRowCell(cell.Row).Value)?.ToString() == "0";

            return allContainedPeriodsAreZero && !quarterlyOrSemiAnnualPeriodIsZero;
        }

        protected override bool HasEnoughNonBlankSubPeriods(Period currentPeriod, RowCategoryEntity rowEntity)
        {
            // This counts empty cells for this row across every period contained in the year, and
            // passes when fewer than three are blank. If those periods were four quarters, two
            // blanks would pass and three would fail.
            return currentPeriod.AnnualPeriod.ContainedPeriods.Select(p => p.GetRowCell(rowEntity.RowNumber)).Count(c => c.IsEmpty()) < 3;
        }

        protected override bool NonFyPeriodsAreEligible(XlInterface.IRange cell, (XlInterface.IRange, XlInterface.IRange) firstAvailableDataCells, RowCategoryEntity rowEntity,
                                                        StandardWorksheet standardWorksheet, int headerRow, Period currentPeriod)
        {
            var firstAvailableQuarterCell = firstAvailableDataCells.Item1;

            // A first data quarter of Q1 tolerates one other blank quarter in the year; Q2 and Q3
            // tolerate none. When a quarter is too sparse, eligibility becomes the negation of
            // IsIntervalOrBlankEop for the row's category.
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

            // When data begins at Q4, only Q4 cells whose value equals the FY cell remain
            // eligible.
            if (RangeTools.IsQ4(firstAvailableQuarterCell, headerRow))
            {
                return RangeTools.IsQ4(cell, headerRow) && cell.HasSameValueAsFyCell(standardWorksheet);
            }

            // Any other case is eligible, including a start quarter that is not sparse.
            return true;
        }
    }
}
