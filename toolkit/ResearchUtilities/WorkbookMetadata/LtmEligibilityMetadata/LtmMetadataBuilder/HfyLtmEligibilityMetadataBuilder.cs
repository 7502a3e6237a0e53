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
    /// <summary>
    /// Half-year variant: the first-available and MRFP rules look only at half-year cells.
    /// </summary>
    public class HfyLtmEligibilityMetadataBuilder : BaseLtmEligibilityMetadataBuilder
    {
        public HfyLtmEligibilityMetadataBuilder(
            LanvoraWorkbook lanvoraWorkbook,
            ITimeSeriesUnitsFinder timeSeriesUnitsFinder = null) : base(
            lanvoraWorkbook,
            timeSeriesUnitsFinder)
        { }

        protected override bool HasEnoughNonBlankSubPeriods(Period currentPeriod, RowCategoryEntity rowEntity)
        {
            // Check for blank sub periods
            var subPeriodCells = currentPeriod.AnnualPeriod
                .ContainedPeriods
                .Select(p => p.GetRowCell(rowEntity.RowNumber));

            // A year passes while at most one of its contained period cells is empty. For example,
            // with H1 blank and H2 filled, the count is 1 and the year passes.
            return subPeriodCells.Count(c => c.IsEmpty()) < 2;
        }

        protected override bool SubPeriodsAreAllZeroButParentPeriodIsNonZero(Period currentPeriod, IRange cell)
        {
            if (currentPeriod.IsAnnual)
            {
                return false;
            }
            var parentPeriod = currentPeriod.ParentPeriod;

            // Zero is detected by text, so a sub-period with a null value is not zero. A parent
            // with a null value counts as non-zero here.
            var subPeriodsAreZero = currentPeriod.ParentPeriod.SubPeriods.All(p => p.GetRowCell(cell.Row).Value != null && p.GetRowCell(cell.Row).Value.ToString().Equals("0"));
            var cellIsZero = parentPeriod.GetRowCell(cell.Row).Value?.ToString() == "0";
            return subPeriodsAreZero && !cellIsZero;
        }

        protected override bool CellIsWithinTheSameYearAsFirstAvailableDataNonFyPeriod(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, StandardWorksheet standardWorksheet)
        {
            // With no half-year data, this returns false, and the cell falls to the different-year
            // checks.
            return firstAvailableDataCells.firstAvailableDataHalfYearCell != null &&
                standardWorksheet.ColumnManager.GetPeriodByColumnNumber(firstAvailableDataCells.firstAvailableDataHalfYearCell.Column).AnnualPeriod.Identifier ==
                currentPeriod.AnnualPeriod.Identifier;
        }

        protected override bool FirstAvailableNonFyCellIsTooCloseToMrfp(Period currentPeriod, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableCells, int mrpColumnNumber)
        {
            // Return true if FAC is too close to or is the MRFP
            return firstAvailableCells.firstAvailableDataHalfYearCell != null && // FAC must not be null
                firstAvailableCells.firstAvailableDataHalfYearCell.Column >= mrpColumnNumber - 1; // FAC period must not be equal or has a column number greater than MRFP
        }

        protected override bool NonFyPeriodsAreEligible(IRange cell, (IRange firstAvailableDataQuarterCell, IRange firstAvailableDataHalfYearCell) firstAvailableDataCells, RowCategoryEntity rowEntity, StandardWorksheet standardWorksheet, int headerRow, Period currentPeriod)
        {
            // The caller only gets here after the same-year check, which needs a non-null
            // half-year cell, so fac is not null here.
            var fac = firstAvailableDataCells.firstAvailableDataHalfYearCell;

            // Returns false if the row is Interval "IsIntervalOverTimePeriod" or a blank EoP "IsPointInTimeEoP", FAC period is H1,
            //   there is no value in the subsequent cell AND the FAC does not have the same value as the FY cell.
            if (fac.IsH1(headerRow) && fac.GetNextCell().IsEmpty() && !fac.HasSameValueAsFyCell(standardWorksheet))
            {
                return !IsIntervalOrBlankEop(cell, rowEntity.RowCategory);
            }

            // Returns true if the FAC is not H2 or the current cell is H2 with the same value as the FY cell.
            return !fac.IsH2(headerRow) || (cell.IsH2(headerRow) && cell.HasSameValueAsFyCell(standardWorksheet));

        }
    }
}
