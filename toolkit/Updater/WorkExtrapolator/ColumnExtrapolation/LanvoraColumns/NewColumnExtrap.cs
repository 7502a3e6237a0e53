/*
 * Abstract base for extrapolators that fill new columns, passing every constructor argument to
 * BaseColumnExtrapolator. It adds a static three-way merge decision and a conflict-cell builder
 * that translates custom formulas into the result cell.
 */
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using UpdaterCommon.Utilities;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraColumns
{
    public abstract class NewColumnExtrap : BaseColumnExtrapolator
    {
        public NewColumnExtrap(
            UpdaterWorkbookContainer workbookContainer, 
            ConflictCellsHelper conflictCellsHelper,
            Resolutions resolutions,
            PeriodCollectionsHelper periodCollectionsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers
        ) : base(
            workbookContainer, 
            conflictCellsHelper,
            resolutions,
            periodCollectionsHelper,
            customChanges,
            preserveDrivers
        )
        {
        }

        /// <summary>
        /// Decision table: any null cell, or a custom cell outside the working range, gives New.
        /// When custom differs from original, it is Conflict if original also differs from new,
        /// otherwise Custom. When custom matches original, it is New. For example, a user-edited
        /// custom value with an unchanged new value gives Custom.
        /// </summary>
        public static MergeDecision GetMergeDecision(CustomIndexedCell customComparable, OriginalIndexedCell originalComparable, 
            NewIndexedCell newTarget)
        {            
            if (customComparable == null || originalComparable == null || newTarget == null)
            {
                return MergeDecision.New;
            }
            if (MergeUtilities.IsOutsideWorkingRange(customComparable.Cell))
            {
                return MergeDecision.New;
            }

            if (CellsAreDifferent(customComparable, originalComparable))
            {
                if (CellsAreDifferent(originalComparable, newTarget))
                {
                    return MergeDecision.Conflict;
                }
                return MergeDecision.Custom;
            } 
            return MergeDecision.New;
        }

        /// <summary>
        /// For a formula, the custom formula is translated into the result target, and null is
        /// returned when translation fails. A constant custom cell always gets a conflict cell.
        /// </summary>
        public override ConflictCell CreateConflictCell(CustomIndexedCell customComparable, NewIndexedCell newTarget, 
            OriginalIndexedCell originalComparable, ResultIndexedCell resultTarget)
        {
            if (customComparable.Cell.HasFormula)
            {
                var translatedFormula = CustomWorkbook.TranslateFormula(customComparable.Cell, resultTarget.Cell, ResultWorkbook);

                if (translatedFormula.Success == true)
                {
                   return ConflictCellsHelper.ConflictCellFactory.Create(customComparable, newTarget, originalComparable, 
                        resultTarget, translatedFormula.Result);
                }
            }
            else 
            {
                return ConflictCellsHelper.ConflictCellFactory.Create(customComparable, newTarget, originalComparable, 
                    resultTarget);
            }
            return null;
        }

        /// <summary>
        /// True only when the custom cell is a driver and the original cell is a Lanvora-formatted
        /// driver.
        /// </summary>
        private static bool CheckIfDriverCell(OriginalIndexedCell originalComparable, CustomIndexedCell customTarget)
        {
            return IsDriver(customTarget, true) && IsLanvoraFormattedDriver(originalComparable, true);
        }
    }
}
