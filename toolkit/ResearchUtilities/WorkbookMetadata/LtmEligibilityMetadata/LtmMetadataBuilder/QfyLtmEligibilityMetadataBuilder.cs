using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.LtmMetadataBuilder
{
    public class QfyLtmEligibilityMetadataBuilder : BaseLtmEligibilityMetadataBuilder
    {
        public QfyLtmEligibilityMetadataBuilder(
            LanvoraWorkbook lanvoraWorkbook,
            ITimeSeriesUnitsFinder timeSeriesUnitsFinder = null) : base(
            lanvoraWorkbook,
            timeSeriesUnitsFinder)
        { }

        /// <summary>
        /// Only quarters are checked. A sibling quarter counts as zero only when its value prints
        /// as "0"; a null value does not. A null parent value counts as non-zero.
        /// </summary>
        protected override bool SubPeriodsAreAllZeroButParentPeriodIsNonZero(Period currentPeriod, IRange cell)
        {
            if (!currentPeriod.IsQuarter)
            {
                return false;
            }
            var parentPeriod = currentPeriod.ParentPeriod;

            var subPeriodsAreZero = currentPeriod.ParentPeriod.SubPeriods.All(p => p.GetRowCell(cell.Row).Value != null && p.GetRowCell(cell.Row).Value.ToString().Equals("0"));
            var cellIsZero = parentPeriod.GetRowCell(cell.Row).Value?.ToString() == "0";
            return subPeriodsAreZero && !cellIsZero;
        }

        protected override bool HasEnoughNonBlankSubPeriods(Period currentPeriod, RowCategoryEntity rowEntity)
        {
            var subPeriodCells = currentPeriod.AnnualPeriod
                .ContainedPeriods
                .Where(c => c.IsQuarter)
                .Select(p => p.GetRowCell(rowEntity.RowNumber));

            // Passes when fewer than 3 quarters of the year are empty. With four quarters, two
            // blanks pass and three fail.
            return subPeriodCells.Count(c => c.IsEmpty()) < 3;
        }

        protected override bool CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, StandardWorksheet standardWorksheet)
        {
            return firstAvailableDataCells.firstAvailableDataQuarterCell != null &&
                   standardWorksheet.ColumnManager.GetPeriodByColumnNumber(firstAvailableDataCells.firstAvailableDataQuarterCell.Column).AnnualPeriod.Identifier ==
                   currentPeriod.AnnualPeriod.Identifier;
        }

        /// <summary>
        /// With the MRFP in column 20, a first available quarter in column 18 or later returns
        /// true. Column 17 returns false.
        /// </summary>
        protected override bool FirstAvailableNonFyCellIsTooCloseToMrfp(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableCells, int mrpColumnNumber)
        {
            // Return true if FAC is too close to or is the MRFP
            return firstAvailableCells.firstAvailableDataQuarterCell != null && // FAC must not be null
                firstAvailableCells.firstAvailableDataQuarterCell.Column >= mrpColumnNumber - 2; // FAC period must not be equal or has a column number greater than MRFP
        }

        protected override bool NonFyPeriodsAreEligible(IRange cell, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, RowCategoryEntity rowEntity, StandardWorksheet standardWorksheet, int headerRow, Period currentPeriod)
        {
            var quarterCell = firstAvailableDataCells.firstAvailableDataQuarterCell;

            // Returns true if current cell is Interval "is IntervalOverTimePeriods", FAC period is Q1, AND there is at least 1 blank cell before it.
            if (quarterCell.IsQ1(headerRow) && MoreThanXQuartersAreBlankInTheYearExceptSelf(quarterCell, 0, standardWorksheet))
            {
                // Unless the blank cell is the Fy cell of the same year.
                if (cell.IsFy(headerRow) && quarterCell.HasSameValueAsFyCell(standardWorksheet))
                {
                    return false;
                }

                return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
            }

            // Returns true if current cell is Interval "is IntervalOverTimePeriods", AND FAC period is Q2, AND there are at least 2 blank quarters in the year of the FAC.
            if (quarterCell.IsQ2(headerRow) && MoreThanXQuartersAreBlankInTheYearExceptSelf(quarterCell, 1, standardWorksheet))
            {
                // Unless the blank quarters are the Q1 and Fy cell of the same year
                if (cell.IsFy(headerRow))
                {
                    // An FY cell is not eligible when every quarter of its year has the same value
                    // as the FY cell.
                    if (standardWorksheet.ColumnManager.GetPeriodByColumnNumber(cell.Column).
                            ContainedPeriods.Where(c => c.IsQuarter).
                            Select(c => c.GetRowCell(cell.Row)).All(c => c.HasSameValueAsFyCell(standardWorksheet)))
                    {
                        return false;
                    }
                }

                // Or the blank quarter is the fiscal year cell (default period in workbook management excel unit convert) has same value with FY.
                return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
            }

            // Returns true if the current cell is not Q3, Q4 or is either Q3 or Q4 with the same value with the FY cell.
            return !(quarterCell.IsQ3(headerRow) || quarterCell.IsQ4(headerRow)) || cell.HasSameValueAsFyCell(standardWorksheet);
        }
    }
}
