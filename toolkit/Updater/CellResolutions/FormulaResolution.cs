/*
 * Applies a resolution whose source cell holds a formula. After the shared formatting and comment
 * pass, it either clears the target or translates the source formula into the target cell through
 * FormulaResolutionDecisionGen. It also records which workbook the formula was taken from, exposed
 * as SourceWorkbook once SetResolution has run.
 */
using QuavaNix.RelationalTranslating.Constructs;




using ToolkitUtilities;

using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using XlInterface;

namespace Updater.CellResolutions
{
    public class FormulaResolution : CellResolution
    {
        /// <summary>
        /// A value from a cell diff, null unless the factory's GetTargetCellValue conditions held;
        /// it is stored here but not read within this class.
        /// </summary>
        public double? TargetCellValue { get; }
        public SourceWorkbook SourceWorkbook { get; private set; }

        public FormulaResolution(UpdaterIndexedCell sourceIndexedCell,
                                ResultIndexedCell targetIndexedCell,
                                bool isConflict,
                                bool takingCustom,
                                OriginalIndexedCell originalIndexedCell,
                                CustomIndexedCell customIndexedCell,
                                NewIndexedCell newIndexedCell,
                                string columnType,
                                UpdaterIndexedCell formattingSourceIndexedCell,
                                double? targetCellValue,
                                CellComment targetCellComment,
                                bool clearTargetContents) : base(sourceIndexedCell, targetIndexedCell, formattingSourceIndexedCell,
                                                                    originalIndexedCell, customIndexedCell, newIndexedCell, columnType, isConflict, takingCustom, targetCellComment, clearTargetContents)
        {
            TargetCellValue = targetCellValue;
        }

        public override void SetResolution(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, CustomWorkbookDetectedChanges customChanges)
        {
            // The base pass runs first, so formatting and comments are in place before the formula
            // is written; any comment from the formula decision is then applied on top of them.
            base.SetResolution(workbookContainer, rowNamesMapper, customChanges);
            SourceWorkbook = DetermineSourceWorkbook(workbookContainer);
            if (ClearTargetContents)
            {
                TargetIndexedCell.Cell.ClearContents(false);
            }
            else
            {
                // A source with no formula object leaves the target unchanged apart from the base
                // pass.
                if(SourceIndexedCell.Cell.Formula != null)
                {
                    ConvertFormula(customChanges);
                }
            }
        }

        private void ConvertFormula(CustomWorkbookDetectedChanges customChanges)
        {
            FormulaResolutionDecision resolutionDecision = new FormulaResolutionDecisionGen(customChanges).ConvertFormula(this);

            if (resolutionDecision.CellComment != null)
            {
                CellCommentHandler.HighlightAndComment(TargetIndexedCell.Cell, resolutionDecision.CellComment);
            }

            if (resolutionDecision.ClearContents)
            {
                TargetIndexedCell.Cell.ClearContents(false);
            } else {
                string convertedForluma = resolutionDecision.ConvertedFormula;
                // Writes only when the translated text differs from the target's current formula,
                // so an unchanged formula is not reassigned.
                if (TargetIndexedCell.Cell.Formula == null || convertedForluma != TargetIndexedCell.Cell.Formula.ToString())
                {
                    TargetIndexedCell.Cell.Formula = resolutionDecision.ConvertedFormula;
                }
            }
        }

        private SourceWorkbook DetermineSourceWorkbook(UpdaterWorkbookContainer workbookContainer)
        {
            // Custom takes priority over the type check; otherwise a source of the result
            // workbook's type gives Result, and any other source gives New.
            if (TakingCustom)
            {
                return SourceWorkbook.Custom;
            }
            if (SourceIndexedCell.UpdaterWorkbook.SameTypeAs(workbookContainer.ResultWorkbook))
            {
                return SourceWorkbook.Result;
            }
            return SourceWorkbook.New;
        }
    }
}
