using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using System;
using System.Collections.Generic;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using UpdaterCommon.Utilities;
using XlInterface;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns
{
    // This class governs the process of extrapolating formulas from the default workbook into custom columns
    public abstract class CustomColumnExtrap : BaseColumnExtrapolator
    {
        public CustomColumnExtrap(UpdaterWorkbookContainer workbookContainer,
            ConflictCellsHelper conflictCellsHelper,
            Resolutions resolutions,
            PeriodCollectionsHelper periodCollectionsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers)
            : base(workbookContainer, conflictCellsHelper, resolutions, periodCollectionsHelper, customChanges, preserveDrivers)
        {
        }

        /// <summary>
        /// Returns null only when the new cell has a formula that cannot be translated into the
        /// result workbook. A value-only new cell always yields a conflict cell, with no translated
        /// formula.
        /// </summary>
        public override ConflictCell CreateConflictCell(CustomIndexedCell customTarget, NewIndexedCell newComparable,
            OriginalIndexedCell originalComparable, ResultIndexedCell resultTarget)
        {
            if (newComparable.Cell.HasFormula)
            {
                var translateResult = newComparable.UpdaterWorkbook.TranslateFormula(newComparable.Cell, resultTarget.Cell, resultTarget.UpdaterWorkbook);
                if (translateResult.Success)
                {
                    return ConflictCellsHelper.ConflictCellFactory.Create(customTarget, newComparable, originalComparable, resultTarget,
                        translateResult.Result);
                }
            } else
            {
                return ConflictCellsHelper.ConflictCellFactory.Create(customTarget, newComparable, originalComparable, resultTarget);
            }


            return null;
        }

        /// <summary>
        /// The checks run in a fixed order: missing comparables, then working range, then drivers,
        /// then the three-way comparison. Reordering them changes which rule wins for cells that
        /// match more than one.
        /// </summary>
        public static MergeDecision GetMergeDecision(OriginalIndexedCell originalComparable,
            CustomIndexedCell customTarget, NewIndexedCell newComparable, bool preserveDrivers)
        {
            // no changes in comparables
            if (newComparable?.Cell == null || originalComparable?.Cell == null)
            {
                // This only throws when the custom cell and at least one comparable are missing. A
                // custom cell alone is enough to keep custom.
                if (customTarget?.Cell == null)
                {
                    throw new Exception("Unexpected data; GetMergeDecision called to decide between 3 null cells");
                }

                return MergeDecision.Custom;
            }

            // outside the working range of the workbook we take new
            if (MergeUtilities.IsOutsideWorkingRange(customTarget.Cell))
            {
                // Outside the working range this runs before the driver check, so even preserved
                // drivers there take new.
                return MergeDecision.New;
            }

            // if its a driver, always take new unless drivers are preserved
            if (IsDriver(customTarget, originalComparable))
            {
                // New comparable is known non-null here, because the first check returned
                // otherwise.
                if (preserveDrivers)
                {
                    // if its a formula driver take new, otherwise the user was
                    // providing a constant override so keep the custom driver
                    return newComparable.Cell.HasFormula ? MergeDecision.New : MergeDecision.Custom;
                }

                return MergeDecision.New;
            }

            // if the original and target are not equal, but both are not the source
            // then we treat them the same and move on.  Of the cells differ from the
            // source we still need to determine if they differ from each other
            if (CellsAreDifferent(newComparable, originalComparable))
            {
                if (CellsAreDifferent(originalComparable, customTarget))
                {
                    // everything is different so its a conflict
                    return MergeDecision.Conflict;
                }

                // the target was pulled from the standard so take new
                return MergeDecision.New;
            }

            // the new method was pulled from the standard workbook so take custom
            return MergeDecision.Custom;
        }

        /// <summary>
        /// A cell counts as a driver only when the original is formatted as one and the custom cell
        /// is also a driver.
        /// </summary>
        private static bool IsDriver(CustomIndexedCell customTarget, OriginalIndexedCell originalComparable)
        {
            return IsLanvoraFormattedDriver(originalComparable, true) && IsDriver(customTarget, true);
        }

        /// <summary>
        /// Each target period's cell in every row of the named range gets the formula of the column
        /// returned for PeriodRelation.Same. Workbooks without the range are left untouched.
        /// </summary>
        public void ExtrapolateTablesOutOfWorkingRange(string rangeName,
            IEnumerable<Period> targetPeriodSet)
        {
            if (!ResultWorkbook.NamesManager.NamedRangeExists(rangeName))
            {
                return;
            }

            var namedRange = ResultWorkbook.Workbook.GetRangeByName(rangeName);
            foreach (var namedRangeRow in namedRange.EnumerableRows)
            {
                foreach (var targetPeriod in targetPeriodSet) 
                {                    

                    var annualColumnNumber = ResultWorkbook.Model.ColumnManager.GetRelativePeriod(PeriodRelation.Same, targetPeriod).GetRowCell(5).Column;
                    var sourceRange = ResultWorkbook.Model.Worksheet.GetCell(namedRangeRow.Row, annualColumnNumber);

                    var destinationRange = ResultWorkbook.Model.Worksheet.GetCell(namedRangeRow.Row, ResultWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(targetPeriod).Column);

                    // The formula is converted before formatting and comments are copied onto the
                    // destination.
                    new FormulaToConvert(destinationRange, sourceRange, ResultWorkbook, ResultWorkbook).Convert();

                    CellCommentHandler.DuplicateFormattingAndComments(destinationRange, sourceRange, false);
                  
                }
            }
        }
    }
}
