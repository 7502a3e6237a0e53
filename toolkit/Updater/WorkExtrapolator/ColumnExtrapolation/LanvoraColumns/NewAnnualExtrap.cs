/*
 * Fills forecast annual columns that the result workbook has past the custom workbook's last
 * forecast annual. NewAnnualExtrap makes one NewAnnualWsExtrap for each diffed worksheet present
 * in the result, custom and original workbooks, runs it, and records how many new periods that
 * sheet got. The worksheet extrapolator's constructor calls LoadProperties to find the new periods
 * and the anchor header cells. Lanvora rows then get a three-way merge decision per new period,
 * which yields a resolution at once or a conflict that is resolved after all Lanvora rows.
 * Custom-added rows copy the last custom period's cell into each new period. All results
 * accumulate in the shared Resolutions.
 */
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using Updater.CellResolutions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using Updater.Utilities;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;
using ToolkitUtilities.Extensions;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraColumns
{
    public class NewAnnualExtrap
    {
        /// <summary>
        /// Keyed by worksheet name. Dictionary.Add throws on a duplicate key, so running
        /// Extrapolate twice on one instance with the same sheets throws.
        /// </summary>
        public Dictionary<string, int> NewAddedFyCountMap { get; } = new Dictionary<string, int>();

        private readonly UpdaterWorkbookContainer workbookContainer;
        private readonly ConflictCellsHelper conflictCellsHelper;
        private readonly Resolutions resolutions;
        private readonly PeriodCollectionsHelper periodCollectionsHelper;
        private readonly CustomWorkbookDetectedChanges customChanges;
        private readonly bool preserveDrivers;

        public NewAnnualExtrap(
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

        public void Extrapolate(
            RowNamesMapper rowNamesMapper,
            CustomWorkbookDetectedChanges customDetectedChanges)
        {
            // Iterates the sheets of the customDetectedChanges argument, while each worksheet
            // extrapolator receives the customChanges given to the constructor.
            foreach (var worksheetName in customDetectedChanges.StandardWorksheetsDiffed)
            {
                var resultWorksheet = workbookContainer.ResultWorkbook.GetStandardWorksheet(worksheetName);
                var customWorksheet = workbookContainer.CustomWorkbook.GetStandardWorksheet(worksheetName);
                var originalWorksheet = workbookContainer.OriginalWorkbook.GetStandardWorksheet(worksheetName);
                // A sheet missing from any of the three workbooks is skipped and gets no entry in
                // NewAddedFyCountMap.
                if (resultWorksheet == null || customWorksheet == null || originalWorksheet == null)
                {
                    continue;
                }
                var worksheetExtrap = new NewAnnualWsExtrap(
                    resultWorksheet,
                    customWorksheet,
                    originalWorksheet,
                    workbookContainer,
                    conflictCellsHelper,
                    resolutions,
                    periodCollectionsHelper,
                    customChanges,
                    preserveDrivers
                );
                // Keys of ExistingRowMods are treated as Lanvora row names in the result workbook,
                // and AddedRows as the rows the custom workbook added.
                var worksheetChanges = customDetectedChanges.WorksheetDetectedChanges[worksheetName];
                worksheetExtrap.ExtrapolateAllRows(
                    worksheetChanges.ExistingRowMods.Keys,
                    worksheetChanges.AddedRows,
                    rowNamesMapper
                );
                // Records the count of new periods, which is 0 when LoadProperties found none.
                NewAddedFyCountMap.Add(worksheetName, worksheetExtrap.UniqueLanvoraForecastedAnnualPeriods.Count);
            }
        }
    }
    public class NewAnnualWsExtrap : NewColumnExtrap
    {
        /// <summary>
        /// Filled while the Lanvora rows are processed and emptied into resolutions only by
        /// ResolveConflicts, after every Lanvora row.
        /// </summary>
        private List<Updater.Constructs.ConflictCell> Conflicts { get; } = new List<Updater.Constructs.ConflictCell>();
        public List<Period> UniqueLanvoraForecastedAnnualPeriods { get; private set; }
        private StandardWorksheet ResultWorksheet { get; }
        private StandardWorksheet CustomWorksheet { get; }
        private StandardWorksheet OriginalWorksheet { get; }
        /// <summary>
        /// Latest forecast annual in the custom sheet; its header cell in the result sheet gives
        /// the column that each new period copies from.
        /// </summary>
        private Period LastCustomPeriod { get; set; }
        private IRange LastCustomPeriodCell { get; set; }
        /// <summary>
        /// Latest forecast annual shared by the custom, result and original sheets; its header in
        /// the original sheet gives the column of the original cell used for comparison.
        /// </summary>
        private Period LastCommonAnnual { get; set; }
        private IRange LastOriginalHeaderCell { get; set; }

        public NewAnnualWsExtrap(
            StandardWorksheet resultWorksheet,
            StandardWorksheet customWorksheet,
            StandardWorksheet originalWorksheet,
            UpdaterWorkbookContainer workbookContainer,
            ConflictCellsHelper conflictCellsHelper,
            Resolutions resolutions,
            PeriodCollectionsHelper periodCollectionsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers
        ) : base (
            workbookContainer,
            conflictCellsHelper,
            resolutions,
            periodCollectionsHelper,
            customChanges,
            preserveDrivers
        )
        {
            ResultWorksheet = resultWorksheet;
            CustomWorksheet = customWorksheet;
            OriginalWorksheet = originalWorksheet;

            // Must run before ExtrapolateAllRows, because both row paths return early when the
            // anchors it sets are null.
            LoadProperties();
        }

        public void ExtrapolateAllRows(
            IEnumerable<string> lanvoraRowNames,
            Dictionary<string, AddedRowMod> customRows,
            RowNamesMapper rowNamesMapper)
        {
            // Lanvora rows go first and their conflicts are resolved before the custom rows are
            // handled.
            ExtrapolateLanvoraRows(lanvoraRowNames, rowNamesMapper);
            ExtrapolateCustomRows(customRows);
        }

        private void LoadProperties()
        {
            // "Forecasted" means annual headers that sort after NewMrqPeriod, which comes from the
            // base class.
            var customForecastedAnnuals = GetForecastedAnnuals(CustomWorksheet, NewMrqPeriod);
            var newForecastedAnnuals = GetForecastedAnnuals(ResultWorksheet, NewMrqPeriod);
            // Example: custom FY24–FY25, result FY24–FY27 and original FY24–FY25 give a last
            // common FY25, unique periods FY26 and FY27, and LastCustomPeriod FY25.
            LastCommonAnnual = GetLastCommonPeriod(
                    customPeriods: customForecastedAnnuals,
                    newPeriods: newForecastedAnnuals,
                    originalPeriods: GetForecastedAnnuals(OriginalWorksheet, NewMrqPeriod)
                );
            // Null when the three sheets share no forecast annual; Lanvora rows are then skipped
            // by the guard in ExtrapolateLanvoraRow.
            LastOriginalHeaderCell = LastCommonAnnual == null ? null : OriginalWorksheet.ColumnManager.GetHeaderCellByPeriod(LastCommonAnnual);
            UniqueLanvoraForecastedAnnualPeriods = FindLanvoraUniquePeriods(newForecastedAnnuals, customForecastedAnnuals);
            // The anchors are set only when there are new periods; otherwise LastCustomPeriodCell
            // stays null and both row paths do nothing.
            if (UniqueLanvoraForecastedAnnualPeriods.Any())
            {
                customForecastedAnnuals.Sort();
                LastCustomPeriod = customForecastedAnnuals.Last();
                // The last custom period must also be a column in the result sheet; if it is
                // missing, construction throws.
                LastCustomPeriodCell = ResultWorksheet.ColumnManager.GetHeaderCellByPeriod(LastCustomPeriod);
                if (LastCustomPeriodCell == null)
                {
                    throw new Exception();
                }
            }
            UniqueLanvoraForecastedAnnualPeriods.Sort();
        }
        private void ExtrapolateLanvoraRows(IEnumerable<string> lanvoraRowNames, RowNamesMapper rowNamesMapper)
        {
            foreach (var lanvoraRowName in lanvoraRowNames)
            {
                // Row names with no matching named range in the result workbook are skipped.
                var row = ResultWorkbook.NamesManager.GetName(lanvoraRowName)?.RefersToRange;
                if (row == null)
                {
                    continue;
                }
                ExtrapolateLanvoraRow(row, lanvoraRowName, rowNamesMapper);
            }
            ResolveConflicts();
        }
        private void ExtrapolateCustomRows(Dictionary<string, AddedRowMod> customRows)
        {
            foreach (var row in customRows)
            {
                // GetRangeByName may return null for an unknown name, and ExtrapolateCustomRow
                // returns early in that case.
                ExtrapolateCustomRow(ResultWorkbook.Workbook.GetRangeByName(row.Value.RowName));
            }
        }
        private void ExtrapolateLanvoraRow(IRange row, string lanvoraRowName, RowNamesMapper rowNamesMapper)
        {
            // nothing to extrapolate if there was a problem
            if (UniqueLanvoraForecastedAnnualPeriods == null || LastCustomPeriodCell == null || LastOriginalHeaderCell == null)
            {
                return;
            }
            // Needs an explicit mapping to a common name. Unlike ScratchworkColumnAdder, there is
            // no fallback to the result name, and the common name must exist in the result
            // workbook.
            var commonRowName = rowNamesMapper.GetCommonRowNameByResultName(lanvoraRowName);
            if (commonRowName == null || !ResultWorkbook.NamesManager.NamedRangeExists(commonRowName))
            {
                return;
            }
            foreach (var newPeriod in UniqueLanvoraForecastedAnnualPeriods)
            {
                // The original cell is the same for every new period: this row in the original
                // sheet at the LastCommonAnnual column.
                ExtrapolateToLanvoraCell(
                    row,
                    OriginalWorkbook.GetIndexedCell(new IndexedCell(GetOriginalCell(commonRowName), OriginalWorkbook)),
                    newPeriod,
                    commonRowName
                );
            }
        }
        private void ExtrapolateCustomRow(IRange row)
        {
            if (UniqueLanvoraForecastedAnnualPeriods == null || LastCustomPeriodCell == null || row == null)
            {
                return;
            }
            var customRowName = ResultWorkbook.GetRowName(row);
            // Every new period receives the custom cell at LastCustomPeriod, so the custom row's
            // last forecast annual is carried forward into each new column.
            foreach (var newPeriod in UniqueLanvoraForecastedAnnualPeriods)
            {
                var resultTarget = ResultWorkbook.GetIndexedCell(customRowName, newPeriod);
                var customTarget = CustomWorkbook.GetIndexedCell(customRowName, LastCustomPeriod);
                if (resultTarget == null || customTarget == null)
                {
                    continue;
                }
                Resolutions.Add(Resolutions.ResolutionFactory.Create(
                    resultTarget,
                    customTarget,
                    null,
                    CustomWorkbook.GetIndexedCell(customTarget.CellIndex),
                    null,
                    null,
                    null,
                    null,
                    false,
                    false
                ));
            }
        }
        private void ExtrapolateToLanvoraCell(IRange row, OriginalIndexedCell originalCell, Period newPeriod, string rowName)
        {
            // Target is the row moved to the new period's column in the result sheet; the next
            // cell is the same row at the last custom period's column.
            var resultTarget = ResultWorkbook.GetIndexedCell(new IndexedCell(
                    row.ChangeColumns(GetAnnualColumn(ResultWorksheet, newPeriod)),
                    rowName,
                    newPeriod
                ));
            var lastCustomResultCell = ResultWorkbook.GetIndexedCell(new IndexedCell(
                    row.ChangeColumns(LastCustomPeriodCell.Column),
                    ResultWorkbook,
                    rowName
                ));
            // The custom and original comparables sit at the last custom column, while the new
            // source sits at the target's own index. So the merge asks whether the user edited the
            // last custom annual and whether the new workbook differs there.
            var customTarget = CustomWorkbook.GetIndexedCell(lastCustomResultCell.CellIndex);
            var newSource = NewWorkbook.GetIndexedCell(resultTarget.CellIndex);
            var originalComparable = OriginalWorkbook.GetIndexedCell(lastCustomResultCell.CellIndex);
            var mergeDecision = GetMergeDecision(customTarget, originalComparable, newSource);

            HandleMergeDecision(
                mergeDecision,
                lastCustomResultCell,
                resultTarget,
                originalCell,
                customTarget,
                newSource
            );
        }
        private void HandleMergeDecision(
            MergeDecision mergeDecision,
            UpdaterIndexedCell sourceCell,
            ResultIndexedCell targetCell,
            OriginalIndexedCell originalCell,
            CustomIndexedCell customCell,
            NewIndexedCell newCell)
        {
            // Formatting and comments from the last custom column are copied onto the target
            // before the decision, so this happens whatever the outcome.
            CellCommentHandler.DuplicateFormattingAndComments(
                targetCell.Cell,
                sourceCell.Cell,
                false
            );
            if (mergeDecision == MergeDecision.New)
            {
                // New: the result cell is both target and source, so its current content is kept.
                Resolutions.Add(Resolutions.ResolutionFactory.Create(
                    targetCell,
                    targetCell,
                    originalCell,
                    customCell,
                    newCell,
                    null,
                    null,
                    null,
                    false,
                    false
                ));
            }
            else if (mergeDecision == MergeDecision.Custom)
            {
                // Custom: the custom cell at the last custom period becomes the source for the new
                // period.
                Resolutions.Add(Resolutions.ResolutionFactory.Create(
                    targetCell,
                    customCell,
                    originalCell,
                    customCell,
                    newCell,
                    null,
                    null,
                    null,
                    false,
                    false
                ));
            }
            else if (mergeDecision == MergeDecision.Conflict)
            {
                HandleConflictResolution(
                    customCell,
                    newCell,
                    originalCell,
                    targetCell
                );
            }
            else
            {
                // Any other MergeDecision value throws.
                throw new ArgumentException();
            }
        }
        private void HandleConflictResolution(
            CustomIndexedCell customCell,
            NewIndexedCell newCell,
            OriginalIndexedCell originalCell,
            ResultIndexedCell targetCell)
        {
            // A custom formula is translated to the target cell first. When translation fails, no
            // conflict is recorded and the cell gets no resolution on this path.
            if(customCell.Cell.HasFormula)
            {
                var translateResult = customCell.UpdaterWorkbook.TranslateFormula(customCell.Cell, targetCell.Cell, targetCell.UpdaterWorkbook);
                if (translateResult.Success == true)
                {
                     Conflicts.Add(ConflictCellsHelper.ConflictCellFactory.Create(
                        customCell,
                        newCell,
                        originalCell,
                        targetCell,
                        translateResult.Result
                    ));
                }
            }
            else
            {
                Conflicts.Add(ConflictCellsHelper.ConflictCellFactory.Create(
                    customCell,
                    newCell,
                    originalCell,
                    targetCell
                ));
            }
            
        }
        /// <summary>
        /// Each queued conflict is resolved against its own original cell, and the result joins the
        /// shared resolutions.
        /// </summary>
        private void ResolveConflicts()
        {
            foreach (var conflict in Conflicts)
            {
                var resolution = ConflictCellsHelper.MergeConflictClient.ResolveConflict(
                    conflict,
                    conflict.OriginalIndexedCell
                );
                Resolutions.Add(resolution);
            }
        }
        private IRange GetOriginalCell(string rowName)
        {
            var originalCell = OriginalWorkbook.Workbook.GetRangeByName(rowName);
            // LastOriginalHeaderCell is non-null here, since ExtrapolateLanvoraRow's guard returns
            // before calling this; null is returned when the name is missing from the original
            // workbook.
            return originalCell?.ChangeColumns(LastOriginalHeaderCell.Column);
        }
        private List<Period> FindLanvoraUniquePeriods(List<Period> newPeriods, List<Period> customPeriods)
        {
            var uniqPeriods = new List<Period>();
            // Returns empty when either list is empty; otherwise both input lists are sorted in
            // place.
            if (!customPeriods.Any() || !newPeriods.Any()) return uniqPeriods;
            customPeriods.Sort();
            var lastCustomPeriod = customPeriods.Last();
            newPeriods.Sort();
            // Example: last custom FY25 and result [FY24, FY25, FY26, FY27] give [FY26, FY27], in
            // ascending order because newPeriods is already sorted.
            if (newPeriods.Last() > lastCustomPeriod)
            {
                foreach (var newPeriod in newPeriods.Where(p => p > lastCustomPeriod))
                {
                    uniqPeriods.Add(newPeriod);
                }
            }
            return uniqPeriods;
        }
        private List<Period> GetForecastedAnnuals(StandardWorksheet worksheet, Period mrqPeriod)
        {
            return worksheet.ColumnManager.PeriodHeaders.Keys.Where(p => p.IsAnnual && p.ToolkitPeriodCompareTo(mrqPeriod) > 0).ToList();
        }
        private Period GetLastCommonPeriod(List<Period> customPeriods, List<Period> newPeriods, List<Period> originalPeriods)
        {
            customPeriods.Sort();
            newPeriods.Sort();
            originalPeriods.Sort();
            // Intersect relies on Period equality, so sorting beforehand does not change the
            // result. LastOrDefault gives null when no period is common.
            var commonPeriods = customPeriods.Intersect(newPeriods).Intersect(originalPeriods).ToList();
            commonPeriods.Sort();

            return commonPeriods.LastOrDefault();
        }
    }
}
