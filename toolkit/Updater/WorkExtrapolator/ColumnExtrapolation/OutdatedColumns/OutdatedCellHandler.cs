/*
 * Decides how each outdated cell in the result workbook gets filled, returning an
 * OutdatedMergeDecision that says whether new content, custom content or a conflict wins.
 * HandleOutdatedCell maps the outdated cell to the same row in a source period and looks up the
 * resolution already recorded for that source cell. When that resolution took custom content it
 * routes to ExtrapolateCustomChanges, otherwise to GetOutdatedCellDecision. Source cells with no
 * recorded resolution, or with a missing original, new or custom cell, fall back to a New
 * decision.
 */
using QuavaNix.ColumnManagement.Construct;
using System;
using ToolkitUtilities;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraColumns;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.OutdatedColumns
{
    public class OutdatedCellHandler : NewColumnExtrap
    {
        /// <summary>
        /// Creates an OutdatedCellHandler instance.
        /// </summary>
        public OutdatedCellHandler(
            UpdaterWorkbookContainer workbookContainer,
            ConflictCellsHelper conflictCellsHelper,
            Resolutions resolutions, 
            PeriodCollectionsHelper periodCollectionsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers)
        : base(workbookContainer, conflictCellsHelper, resolutions, periodCollectionsHelper, customChanges, preserveDrivers) { }

        /// <summary>
        /// Builds a decision after the source cell's resolution took custom content.
        /// customSourceCell and customCell are the custom workbook's cell at the source period, and
        /// customTargetCell is the custom workbook's cell at the outdated position, which may
        /// replace the source before the decision is built.
        /// </summary>
        public static OutdatedMergeDecision ExtrapolateCustomChanges(CustomIndexedCell customSourceCell,
                                                                 OriginalIndexedCell originalCell,
                                                                 CustomIndexedCell customCell,
                                                                 NewIndexedCell newCell,
                                                                 OutdatedCell outdatedCell,
                                                                 CustomIndexedCell customTargetCell)
                                                                 
        {
            // These keep their defaults, giving a Custom decision with no comment, when the source
            // holds a formula or when both source and target are empty.
            var addSourceAsComment = false;
            CellComment cellComment = null;
            UpdaterIndexedCell tempCell = null;

            // overwrite if custom change from constant to constant exists
            if (customSourceCell.Cell.Value != null &&
                !customSourceCell.Cell.HasFormula &&
                newCell?.Cell != null &&
                !newCell.Cell.HasFormula &&
                newCell.Cell.Value != null)
            {
                 // A constant in the custom source and a constant in the new cell means the new
                 // value replaces the custom one. Example: custom source 120 and new 135 give New
                 // with the new cell as source, and the comment names the custom cell's column.
                 return new OutdatedMergeDecision(MergeDecision.New,
                                                      outdatedCell,
                                                      newCell,
                                                      customCell,
                                                      newCell,
                                                      originalCell,
                                                      clearCellContents: false,
                                                      cellComment: CellComments.ConstantsTakenFromNew(customCell.Column));
            }            

            // With a formula at the target and none at the source, the source is flagged to be
            // added as a comment; the manual-update comment is added only when the source holds a
            // constant, not when it is empty.
            if (customTargetCell.Cell.HasFormula && !customSourceCell.Cell.HasFormula)
            {
                addSourceAsComment = true;      
                if (customSourceCell.Cell.Value != null)
                {
                    cellComment = CellComments.ConstantsMustBeUpdatedManually;
                }
            }
            else if ((customSourceCell.Cell.Value != null && !customSourceCell.Cell.HasFormula) || 
                (customTargetCell.Cell.Value != null && !customTargetCell.Cell.HasFormula && customSourceCell.Cell.Value == null && !customSourceCell.Cell.HasFormula))
            {
                // Reached when the source is a constant, so the target is a constant or empty but
                // never a formula, or when the source is empty and the target is a constant.
                if (customTargetCell.Cell.Value != null && !customTargetCell.Cell.HasFormula)
                {
                    // swap the cell we want to override
                    tempCell = customSourceCell;
                    // When the target holds its own constant, it becomes the decision's source and
                    // the custom source moves into tempCell. Example: source 5 and target 7 give
                    // source 7 with tempCell 5; source 5 with an empty target keeps source 5 and a
                    // null tempCell.
                    customSourceCell = customTargetCell;
                }

                cellComment = CellComments.ConstantsMustBeUpdatedManually;
            }
            
            // tempCell is null unless the swap ran, and the comment flag is true only from the
            // formula-target branch.
            return new OutdatedMergeDecision(MergeDecision.Custom,
                                            outdatedCell,
                                            customSourceCell,
                                            customCell,
                                            newCell,
                                            originalCell,
                                            tempCell,
                                            addSourceAsComment,
                                            cellComment);
          
        }

        /// <summary>
        /// Tests whether the custom workbook changed the source cell relative to the original.
        /// HandleOutdatedCell calls this only when the source resolution is not taking custom. In
        /// that case, a changed cell yields New with the custom cell as tempCell, and an unchanged
        /// cell yields New with possibly refreshed colors.
        /// </summary>
        public static OutdatedMergeDecision GetOutdatedCellDecision(UpdaterIndexedCell sourceCell,
                                                                    OutdatedCell outdatedCell,
                                                                 CellResolutions.CellResolution cellResolution,
                                                                 CustomIndexedCell customComparable,
                                                                 OriginalIndexedCell originalComparable,
                                                                 NewIndexedCell newTarget)
                                                                 
        {
            // The comparables (including the originalComparable) are all set equal to the previous year's cell that didn't change
            // So the check below is literally just asking if the previous year's cell changed
            if (CellsAreDifferent(customComparable, originalComparable)) {
                // Hard-conflict:
                if (cellResolution.TakingCustom) {
                    // Taking custom produces a conflict only when the new workbook also changed
                    // the cell; customComparable is passed as tempCell here as well.
                    if (CellsAreDifferent(newTarget, originalComparable))
                    {
                        return new OutdatedMergeDecision(MergeDecision.Conflict,
                                            outdatedCell,
                                                            sourceCell,
                                                            customComparable,
                                                            newTarget,
                                                            originalComparable,
                                                            customComparable);
                    }
                    return new OutdatedMergeDecision(MergeDecision.Custom,
                                                            outdatedCell,
                                                            sourceCell,
                                                            customComparable,
                                                            newTarget,
                                                            originalComparable);
                }
                // The custom change was not taken, so New wins, but the custom cell still travels
                // along as tempCell.
                return new OutdatedMergeDecision(MergeDecision.New,
                                            outdatedCell,
                                            sourceCell,
            customComparable,
            newTarget,
            originalComparable,
            tempCell: customComparable
            );
            }

            // Otherwise, there's been no source change
            // If the font/fill are the same both before and now, take the new ones
            var tempCell = customComparable;
            // Colors are refreshed only when the custom cell kept the original's font and fill; a
            // recolored custom cell keeps its own. Example: matching font and fill on original and
            // custom cause the new target's colors to be written onto tempCell before it is
            // returned.
            if (originalComparable.Cell.FontColor == customComparable.Cell.FontColor && originalComparable.Cell.InteriorColor == customComparable.Cell.InteriorColor)
            {
                tempCell.Cell.FontColor = newTarget.Cell.FontColor;
                tempCell.Cell.InteriorColor = newTarget.Cell.InteriorColor;
            }
            return new OutdatedMergeDecision(MergeDecision.New,
                                            outdatedCell,
                                                            sourceCell,
                                                            customComparable,
                                                            newTarget,
                                                            originalComparable,
                tempCell: tempCell
            );
        }

        /// <summary>
        /// Resolves one outdated cell against the cell in the same row of sourcePeriod. A null
        /// sourcePeriod yields New with the UnableToUpdateCellContents comment and the new
        /// workbook's cell as source.
        /// </summary>
        public OutdatedMergeDecision HandleOutdatedCell(OutdatedCell outdatedCell, Period sourcePeriod, RowNamesMapper rowNamesMapper)
        {
            var newWorkbookCell = NewWorkbook.GetIndexedCell(outdatedCell.CellIndex);
            if (sourcePeriod == null)
            {
                return new OutdatedMergeDecision(MergeDecision.New,
                                                 outdatedCell,
                                                 newWorkbookCell,
                                                 null,
                                                 newWorkbookCell,
                                                 null,
                                                 cellComment: CellComments.UnableToUpdateCellContents);
            }

            // This row-name and source-period index addresses the source cell in every workbook.
            var sourcePeriodCellIndex = new CellIndex(outdatedCell.RowName, sourcePeriod);

            if (!Resolutions.Contains(sourcePeriodCellIndex))
            {
                return new OutdatedMergeDecision(MergeDecision.New, outdatedCell,
                                                 ResultWorkbook.GetIndexedCell(sourcePeriodCellIndex),
                                                 null, newWorkbookCell);
            }

            var originalWorkbookCell = OriginalWorkbook.GetIndexedCell(sourcePeriodCellIndex);
            var customWorkbookCell = CustomWorkbook.GetIndexedCell(sourcePeriodCellIndex);


            var cellResolution = Resolutions[sourcePeriodCellIndex];
            // SetResolution runs on the source resolution, and on any resolution already recorded
            // at the outdated index, before the custom cells are compared.
            if (cellResolution.TakingCustom)
            {
                cellResolution.SetResolution(WorkbookContainer, rowNamesMapper, CustomChanges);
                if (Resolutions.Contains(outdatedCell.CellIndex))
                {
                    // does not apply to outdated due to the target cell not coming from the result workbook
                    Resolutions[outdatedCell.CellIndex].SetResolution(WorkbookContainer, rowNamesMapper, CustomChanges);
                }
                // The custom source-period cell is passed as both customSourceCell and customCell,
                // and the custom cell at the outdated position is the target that may replace it.
                return ExtrapolateCustomChanges(customWorkbookCell,
                                                        originalWorkbookCell,
                                                        customWorkbookCell,
                                                        newWorkbookCell,
                                                        outdatedCell, 
                                                        CustomWorkbook.GetIndexedCell(outdatedCell.CellIndex));
            }

            if (originalWorkbookCell == null || newWorkbookCell == null || customWorkbookCell == null)
            {
                return new OutdatedMergeDecision(MergeDecision.New,
                                                 outdatedCell,
                                                 ResultWorkbook.GetIndexedCell(sourcePeriodCellIndex),
                                                 null,
                                                 newWorkbookCell);
            }

            // The result workbook's source-period cell, not the new one, becomes the decision's
            // source cell.
            var resultWorkbookCell = ResultWorkbook.GetIndexedCell(sourcePeriodCellIndex);
            return GetOutdatedCellDecision(resultWorkbookCell, outdatedCell, cellResolution, customWorkbookCell, originalWorkbookCell, newWorkbookCell);

        }
    }
} 
