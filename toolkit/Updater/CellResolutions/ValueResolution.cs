/*
 * Applies a resolution whose content is a plain value. After the shared formatting and comment
 * pass, the target cell is either cleared or given the value fixed at construction.
 */
using ToolkitUtilities;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;

using Updater.Utilities;
using XlInterface;

namespace Updater.CellResolutions
{
    public class ValueResolution : CellResolution
    {
        private object Value { get; }

        /// <summary>
        /// isChange is passed to the base as takingCustom.
        /// </summary>
        public ValueResolution(UpdaterIndexedCell sourceIndexedCell,
                                ResultIndexedCell targetIndexedCell,
                                UpdaterIndexedCell formattingSourceIndexedCell,
                                OriginalIndexedCell originalIndexedCell,
                                CustomIndexedCell customIndexedCell,
                                NewIndexedCell newIndexedCell,
                                string columnType,
                                object value,
                                bool isConflict,
                                bool isChange,
                                CellComment targetCellComment,
                                bool clearTargetContents,
                                object targetCellValueOverride) : base(sourceIndexedCell, targetIndexedCell, formattingSourceIndexedCell, originalIndexedCell, customIndexedCell, newIndexedCell, columnType, isConflict, isChange, targetCellComment, clearTargetContents)
        {
            // An override replaces the source value unless it is a double NaN. An override of 5.0
            // is written as 5.0, double.NaN falls back to the source value, and a non-double
            // override such as text is used as given.
            if (targetCellValueOverride != null && (!(targetCellValueOverride is double) || !double.IsNaN((double)targetCellValueOverride)))
            {
                Value = targetCellValueOverride;
            } else
            {
                Value = value;
            }
        }

        public override void SetResolution(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, CustomWorkbookDetectedChanges customChanges)
        {
            // Base runs first, so the value is written after formatting and comments are copied.
            base.SetResolution(workbookContainer, rowNamesMapper, customChanges);
            if (ClearTargetContents)
            {
                TargetIndexedCell.Cell.ClearContents(false);
            }
            else
            {
                TargetIndexedCell.Cell.Value = Value;
            }
        }
    }
}
