/*
 * Drives the update of every outdated cell. For each cell it picks a source period and asks a
 * fresh OutdatedCellHandler for a merge decision. New and Custom decisions become resolutions
 * right away, while conflicts are queued. Queued conflicts are resolved only after all cells are
 * decided. Then the left border of the column after the original workbook's MRQ column is removed
 * on each worksheet that had outdated cells. The resolutions, the per-worksheet last historical
 * year cache and the conflict queue are shared across these steps, and UpdateOutdatedCells calls
 * them in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Updater.CellResolutions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using WorkbookDiffer.Constructs;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using XlInterface;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.OutdatedColumns
{
    public class OutdatedColumnHandler
    {
        private readonly UpdaterWorkbookContainer workbookContainer;
        private readonly Resolutions resolutions;
        private readonly ConflictCellsHelper conflictCellsHelper;
        private readonly PeriodCollectionsHelper periodCollectionsHelper;
        private readonly CustomWorkbookDetectedChanges customChanges;
        private readonly bool preserveDrivers;

        /// <summary>
        /// Row read in a conflict's column, and the text it must hold, for a manual resolution to
        /// get the partial-update review comment; the same text is matched against the new
        /// workbook's AA.UpdateType value.
        /// </summary>
        private const int PartialLabelCellRow = 2;
        private const string PartialString = "Partial";

        /// <summary>
        /// Maps a worksheet name to the column number of its last historical fiscal year, filled
        /// the first time a worksheet's outdated cell is seen.
        /// </summary>
        public Dictionary<string, int> LastHistoricalFyByWs { get; } = new Dictionary<string, int>();
        /// <summary>
        /// Filled by HandleOutdatedMergeDecision and drained by ResolveConflicts.
        /// </summary>
        private List<ConflictCell> Conflicts { get; } = new List<ConflictCell>();

        public OutdatedColumnHandler(
            UpdaterWorkbookContainer workbookContainer,
            ConflictCellsHelper conflictCellsHelper,
            Resolutions resolutions,
            PeriodCollectionsHelper periodCollectionsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers)
        {
            this.workbookContainer = workbookContainer;
            this.conflictCellsHelper = conflictCellsHelper;
            this.resolutions = resolutions;
            this.periodCollectionsHelper = periodCollectionsHelper;
            this.customChanges = customChanges;
            this.preserveDrivers = preserveDrivers;
        }

        public void UpdateOutdatedCells(List<OutdatedCell> outdatedCells, RowNamesMapper rowNamesMapper)
        {
            foreach (var outdatedCell in outdatedCells)
            {
                // The cache entry must exist before the lookup passed to GetSourcePeriod below,
                // which would otherwise fail.
                if (!LastHistoricalFyByWs.ContainsKey(outdatedCell.WorksheetName))
                {
                    LastHistoricalFyByWs.Add(outdatedCell.Cell.Worksheet.Name,
                        GetLastHistoricAnnualColumn(
                            outdatedCell.StandardWorksheet,
                            workbookContainer.CustomWorkbook.MrqPeriod));
                }
                
                // A new handler is built for each cell, but all of them share the same
                // resolutions, so resolutions added for earlier cells are visible to later ones.
                var outdatedCellHandler = new OutdatedCellHandler(
                    workbookContainer,
                    conflictCellsHelper,
                    resolutions,
                    periodCollectionsHelper,
                    customChanges,
                    preserveDrivers);

                var mergeDecision = outdatedCellHandler.HandleOutdatedCell(
                    outdatedCell, 
                    GetSourcePeriod(outdatedCell, LastHistoricalFyByWs[outdatedCell.WorksheetName]),
                    rowNamesMapper);

                HandleOutdatedMergeDecision(outdatedCell, mergeDecision);
            }

            // Conflicts are resolved only after every cell has been decided, and borders are
            // removed only on worksheets that had at least one outdated cell.
            ResolveConflicts();
            RemoveOldMrqBorders(LastHistoricalFyByWs.Keys);
        }

        internal void HandleOutdatedMergeDecision(OutdatedCell outdatedCell, OutdatedMergeDecision mergeDecision) 
        {
            // Both New and Custom resolutions target the outdated cell itself. New also uses it as
            // the source, so the decision's SourceCell matters only for Custom, and tempCell is
            // passed as null in both.
            var resultTarget = outdatedCell.IndexedCell;

            if (mergeDecision.MergeDecision == MergeDecision.New)
            {
                resolutions.Add(
                    resolutions.ResolutionFactory.Create(
                        resultTarget,
                        resultTarget,
                        mergeDecision.OriginalCell,
                        mergeDecision.CustomCell,
                        mergeDecision.NewCell,
                        mergeDecision.SourceFormattingCell,
                        tempCell: null,
                        targetCellComment: mergeDecision.CellComment,
                        clearCellContents: mergeDecision.ClearCellContents));
            }
            else if (mergeDecision.MergeDecision == MergeDecision.Custom)
            {
                resolutions.Add(
                    resolutions.ResolutionFactory.Create(
                        resultTarget,
                        mergeDecision.SourceCell,
                        mergeDecision.OriginalCell,
                        mergeDecision.CustomCell,
                        mergeDecision.NewCell,
                        mergeDecision.SourceFormattingCell,
                        tempCell: null,
                        targetCellComment: mergeDecision.CellComment,
                        clearCellContents: mergeDecision.ClearCellContents));
            }
            else if (mergeDecision.MergeDecision == MergeDecision.Conflict)
            {
                // On the custom side, a conflict uses the custom workbook's cell in the outdated
                // row at the source cell's column. On the new side, it uses the new workbook's
                // cell at the outdated position. A translated formula is supplied only when the
                // source cell has a formula.
                var resultCell = workbookContainer.ResultWorkbook.GetIndexedCell(
                    new IndexedCell(mergeDecision.OutdatedCell.Cell, workbookContainer.ResultWorkbook));
                Conflicts.Add(
                    conflictCellsHelper.ConflictCellFactory.Create(
                        workbookContainer.CustomWorkbook.GetIndexedCell(mergeDecision.OutdatedCell.RowName, mergeDecision.SourceCell.Column),
                        workbookContainer.NewWorkbook.GetIndexedCell(mergeDecision.OutdatedCell.CellIndex),
                        mergeDecision.OriginalCell,
                        resultCell,
                        mergeDecision.SourceCell.Cell.HasFormula
                            ? BuildCastedModFormula(mergeDecision)
                            : null));
            }
            else
            {
                // Any MergeDecision value other than these three is rejected.
                throw new ArgumentException();
            }

        }

        internal void ResolveConflicts()
        {
            
            // True only when the new workbook's AA.UpdateType name reads Partial; a missing value
            // gives null, which ?? turns into false.
            var readyForReview = workbookContainer.NewWorkbook.Workbook.GetValueByName("AA.UpdateType")?.ToString().Equals(PartialString) ?? false;            

            foreach (var conflictCell in Conflicts)
            {
                // The merge conflict client receives each queued conflict with its original cell
                // and returns the resolution that decides which side won.
                var resolution = conflictCellsHelper.MergeConflictClient.ResolveConflict(conflictCell, conflictCell.OriginalIndexedCell);
                var resolutionRange = resolution.TargetIndexedCell.Cell;
                // only informative if manual resolution
                if (!resolution.TakingCustom && readyForReview &&
                   Convert.ToString(resolutionRange.Worksheet.GetCell(PartialLabelCellRow, resolutionRange.Column).Value)
                            .Equals(PartialString))
                {
                    // Reached only when the resolution does not take custom, the update is
                    // partial, and row 2 of the target's column reads Partial; Convert.ToString
                    // maps an empty label cell to an empty string, so the match simply fails.
                    resolution.TargetCellComment = ToolkitUtilities.CellComments.ReviewPartialUpdateCells;
                }
                resolutions.Add(resolution);
            }

            // Clearing the queue stops the same conflicts from being resolved twice if the handler
            // is reused.
            Conflicts.Clear();
        }

        /// <summary>
        /// Determines the source period to search for the outdated cell's new formula.  Returns null if no source period can be found (ex: the column is a transition).
        /// </summary>
        private Period GetSourcePeriod(OutdatedCell outdatedCell, int lastHistoricalFyColumn)
        {
            // A null here makes HandleOutdatedCell return New with the UnableToUpdateCellContents
            // comment.
            if (((Period)outdatedCell.Column).IsTransition)
            {
                return null;
            }

            if (((Period)outdatedCell.Column).IsAnnual)
            {
                // the last historic column will be a case for translated models since they won't contain MRQPeriods
                var sourceColumn = outdatedCell.Cell.ChangeColumns(lastHistoricalFyColumn);
                return sourceColumn == null
                     ? (Period)null
                     : outdatedCell.StandardWorksheet.ColumnManager.GetPeriodByColumnNumber(sourceColumn.Column);
            }

            // Other period types use the period that the column manager relates to the column's
            // period through PeriodRelation.Same.
            return GetSubyearSourcePeriod(outdatedCell);
        }

        private Period GetSubyearSourcePeriod(OutdatedCell outdatedCell) =>
            outdatedCell.StandardWorksheet.ColumnManager.GetRelativePeriod(PeriodRelation.Same, outdatedCell.Column as Period);

        private string BuildCastedModFormula(OutdatedMergeDecision mergeDecision)
        {
            var sourceCell = mergeDecision.SourceCell;
            var sourceUpdaterWorkbook = sourceCell.UpdaterWorkbook;
            var destinationTarget = mergeDecision.OutdatedCell.Cell;
            // Translates the source cell's formula into the outdated cell's position in the result
            // workbook, and the result becomes the conflict cell's formula.
            var translateResult = sourceUpdaterWorkbook.TranslateFormula(sourceCell.Cell, destinationTarget, workbookContainer.ResultWorkbook);
            var calculatedFormula = translateResult.Result;

            return calculatedFormula;
        }

        private int GetLastHistoricAnnualColumn(StandardWorksheet worksheet, Period mrqPeriod)
        {
            // For an annual MRQ period, the MRQ header column is itself the answer; otherwise the
            // method steps back one fiscal year from the MRQ period and takes the column of that
            // period's row-5 cell.
            if (mrqPeriod.IsAnnual)
            {
                return worksheet.ColumnManager.GetHeaderCellByPeriod(mrqPeriod).Column;
            }

            // if quarterly, source is last historical FY
            // assumes that models can only be quarterly or annual
            return ((Column)worksheet.ColumnManager.GetRelativePeriod(
                    mrqPeriod,
                    -1,
                    PeriodTypeRelations.FiscalYear.PeriodTypeString))
                .GetRowCell(5).Column;
        }
        
        /// <summary>
        /// Only names that resolve to a standard worksheet in the result workbook are processed,
        /// using the original workbook's MRQ period looked up in that worksheet's columns.
        /// </summary>
        private void RemoveOldMrqBorders(IEnumerable<string> worksheetNames)
        {
            var validWorksheets =
                from worksheetName in worksheetNames
                let ws = workbookContainer.ResultWorkbook.GetStandardWorksheet(worksheetName)
                where ws != null
                select ws;
            
            foreach (var worksheet in validWorksheets)
            {
                RemoveOldMrqBorder(
                    worksheet, 
                    worksheet.ColumnManager.GetHeaderCellByPeriod(workbookContainer.OriginalWorkbook.MrqPeriod).Column);
            }
        }
        
        private void RemoveOldMrqBorder(StandardWorksheet worksheet, int oldMrqColumnNumber)
        {
            // Clears the left edge border of the column right after the old MRQ column, from row 1
            // to the last working row. Example: an old MRQ in column 12 clears the left border of
            // column 13.
            worksheet.Worksheet.GetRange(
                1,
                oldMrqColumnNumber + 1,
                worksheet.GetLastWorkingRow().Row,
                oldMrqColumnNumber + 1)
                .RemoveBorders(BorderIndex.EdgeLeft);
        }
    }
}
