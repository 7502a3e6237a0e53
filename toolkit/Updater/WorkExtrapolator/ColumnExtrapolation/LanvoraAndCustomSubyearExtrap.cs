/*
 * Works out which forecast subyear periods were added both in the new and the custom workbook but
 * not in the original, and writes a cell resolution for each cell in those columns. The
 * constructor finds these periods, groups them and finds the prior subyear sets they are compared
 * against. ExtrapolateAllRows then handles each diffed standard worksheet. Rows added in the
 * custom workbook take the custom value for every such period. Rows in the updated-rows map go
 * through GetMergeDecision against a comparable original period, and the decision becomes a
 * resolution added to the shared Resolutions collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using UpdaterCommon.Utilities;
using WorkbookDiffer.Constructs.Mods;
namespace Updater.WorkExtrapolator.ColumnExtrapolation
{
    public class LanvoraAndCustomSubyearExtrap : BaseColumnExtrapolator
    {
        /// <summary>
        /// Periods present in both the new and custom forecasted subyears but absent from the
        /// original ones; an empty list turns every later step into a no-op.
        /// </summary>
        public List<Period> LanvoraAndCustomSubyears { get; }

        /// <summary>
        /// Stays null when no added subyears exist, because the constructor returns before
        /// assigning it; only the loops guarded by the emptiness check read it.
        /// </summary>
        List<Period> PriorSubyearSets { get; }

        /// <summary>
        /// Starts as an empty list so loops over it do nothing when the constructor returns early;
        /// otherwise it holds the added subyears grouped by SplitList using SubyearsInGroup.
        /// </summary>
        List<List<Period>> LanvoraAndCustomPeriodSets { get; } = new List<List<Period>>();
        public LanvoraAndCustomSubyearExtrap(UpdaterWorkbookContainer workbookContainer,
                                              ConflictCellsHelper conflictCellsHelper, Resolutions resolutions,
                                              PeriodCollectionsHelper periodCollectionsHelper,
                                              CustomWorkbookDetectedChanges customChanges, bool preserveDrivers) : base(
                                                                                                                        workbookContainer, conflictCellsHelper, resolutions,
                                                                                                                        periodCollectionsHelper, customChanges, preserveDrivers)
        {
            LanvoraAndCustomSubyears = GetLanvoraAndCustomAddedSubyears();
            if (!LanvoraAndCustomSubyears.Any())
                return;
            // Grouping has to happen before GetComparablePeriod is called, since that call
            // receives the set a period belongs to.
            LanvoraAndCustomPeriodSets = SplitList(LanvoraAndCustomSubyears, SubyearsInGroup);
            // The result workbook model is cast to StandardWorksheet to pass its current period
            // header keys; a model of another type throws InvalidCastException here.
            PriorSubyearSets = GetPriorSubyearSet(false, OriginalWorkbook.MrqPeriod, NewMrqPeriod,
                                                  PeriodCollectionsHelper.OriginalPeriods, PeriodCollectionsHelper.CustomPeriods,
                                                  PeriodCollectionsHelper.NewPeriods,
                                                  ((StandardWorksheet) workbookContainer.ResultWorkbook.Model).
                                                    ColumnManager.PeriodHeaders.Keys.ToList());
            // Without prior sets no comparable period can be found, so construction fails with a
            // plain Exception rather than producing an extrapolator with nothing to compare
            // against.
            if (!PriorSubyearSets.Any())
                throw new Exception();


        }
        /// <summary>
        /// Decides New, Custom or Conflict for one cell. The custom and new cells are read at the
        /// target period, and the original cell at the comparable period.
        /// </summary>
        public static MergeDecision GetMergeDecision(Period targetPeriod, string rowName, Period comparablePeriod,
                                                     bool preserveDrivers, CustomUpdaterWorkbook customWorkbook,
                                                     OriginalUpdaterWorkbook originalWorkbook,
                                                     NewUpdaterWorkbook newWorkbook)
        {
            OriginalIndexedCell originalComparable = originalWorkbook.GetIndexedCell(rowName, comparablePeriod);
            CustomIndexedCell    customTarget      = customWorkbook.GetIndexedCell(rowName, targetPeriod);
            NewIndexedCell       newComparable     = newWorkbook.GetIndexedCell(rowName, targetPeriod);


            // Custom cells outside the working range always take the new workbook's value, before
            // any driver or difference check.
            if (customTarget.Cell.IsOutsideWorkingRange())
                return MergeDecision.New;

            // With preserveDrivers set, a driver cell keeps the custom value unless the new
            // workbook has a formula there.
            if (preserveDrivers && CheckIfDriverCell(originalComparable, customTarget))
            {
                if (newComparable.Cell.HasFormula)
                    return MergeDecision.New;
                return MergeDecision.Custom;
            }

            // Worked case: if the custom cell differs from the original comparable and the new
            // cell also differs, the result is Conflict. If only the custom cell differs, the
            // result is Custom. If the custom cell matches, the result is New.
            if (CellsAreDifferent(customTarget, originalComparable))
            {
                if (CellsAreDifferent(newComparable, originalComparable))
                    return MergeDecision.Conflict;
                return MergeDecision.Custom;
            }
            return MergeDecision.New;
        }


        public void ExtrapolateAllRows(Dictionary<string, List<string>> updatedRowNames)
        {
            // PriorSubyearSets is null in this case, so returning here keeps the later code from
            // reading it.
            if (!LanvoraAndCustomSubyears.Any())
                return;
            foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                // For each worksheet, custom-added rows are resolved before existing rows, and
                // each resolution is added to Resolutions in that order.
                ExtrapolateCustomRows(worksheetName, CustomChanges.WorksheetDetectedChanges);
                ExtrapolateExistingRows(worksheetName, updatedRowNames);
            }
        }

        public override ConflictCell CreateConflictCell(CustomIndexedCell customTarget, NewIndexedCell newTarget,
                                                        OriginalIndexedCell originalComparable,
                                                        ResultIndexedCell resultTarget)
        {
            // When the custom cell has a formula, it is translated into the result cell's context.
            // If translation fails, null is returned and no conflict cell is made.
            if (customTarget.Cell.HasFormula)
            {
                RelationalTranslateResult result =
                    customTarget.UpdaterWorkbook.TranslateFormula(customTarget.Cell, resultTarget.Cell,
                                                                  resultTarget.UpdaterWorkbook);
                if (result.Success)
                {
                    return ConflictCellsHelper.ConflictCellFactory.Create(customTarget, newTarget, originalComparable,
                                                                          resultTarget, result.Result);
                }
            }
            else
            {
                return ConflictCellsHelper.ConflictCellFactory.Create(customTarget, newTarget, originalComparable,
                                                                      resultTarget);
            }
            return null;
        }

        internal CellResolutions.CellResolution CreateCellResolutionGivenMergeDecision(MergeDecision mergeDecision,
                                                                                       string rowName,
                                                                                       Period targetPeriod,
                                                                                       Period comparablePeriod)
        {
            ResultIndexedCell resultIndexedCell = ResultWorkbook.GetIndexedCell(rowName, targetPeriod);
            NewIndexedCell    newIndexedCell    = NewWorkbook.GetIndexedCell(rowName, targetPeriod);
            CustomIndexedCell customIndexedCell = CustomWorkbook.GetIndexedCell(rowName, targetPeriod);
            OriginalIndexedCell originalIndexedCell = OriginalWorkbook.GetIndexedCell(rowName, comparablePeriod);
            // Custom passes the original and new cells along with the custom value. New uses the
            // new cell as the source. Any other decision, such as Conflict, goes to the conflict
            // formula handling.
            if (mergeDecision.Equals(MergeDecision.Custom))
                return GetCustomCellResolution(resultIndexedCell.CellIndex, originalIndexedCell, newIndexedCell);
            
            if (mergeDecision.Equals(MergeDecision.New))
                return Resolutions.ResolutionFactory.Create(resultIndexedCell, newIndexedCell, originalIndexedCell,
                                                            customIndexedCell, newIndexedCell, customIndexedCell);

            OriginalIndexedCell originalIndexedCell_ = originalIndexedCell;
            CustomIndexedCell customIndexedCell_ = customIndexedCell;
            return HandleConflictFormulaCellResolution(newIndexedCell, customIndexedCell_, resultIndexedCell,
                                                       originalIndexedCell_);
        }

        static bool CheckIfDriverCell(OriginalIndexedCell originalComparable, CustomIndexedCell customTarget)
        {
            return IsDriver(customTarget) && IsLanvoraFormattedDriver(originalComparable);
        }

        void ExtrapolateCustomRows(string worksheetName,
                                   Dictionary<string, CustomWorksheetDetectedChanges> worksheetChanges)
        {
            // The dictionary indexer throws KeyNotFoundException if the worksheet has no detected
            // changes. The grouped periods are flattened again for each added row.
            foreach (AddedRowMod addedRowMod in worksheetChanges[worksheetName].AddedRows.Values.ToList())
            {
            List<Period> flattenedPeriods = new List<Period>();
            foreach (List<Period> periods in LanvoraAndCustomPeriodSets){
             foreach (Period period in periods){
              flattenedPeriods.Add(period);
             }
            }
                foreach (Period period in flattenedPeriods)
                {
                    // Added rows have no original counterpart, so each cell is resolved from the
                    // custom workbook with no original or new cell.
                    Resolutions.Add(
                        GetCustomCellResolution(new WorkbookDiffer.Constructs.CellIndex(addedRowMod.RowName, period)));
                }
            }
        }

        /// <summary>
        /// The custom cell is passed in two argument positions of the factory, and the last one is
        /// null; the original and new cells are optional context.
        /// </summary>
        CellResolutions.CellResolution GetCustomCellResolution(WorkbookDiffer.Constructs.CellIndex cellIndex,
                                                               OriginalIndexedCell originalIndexedCell = null,
                                                               NewIndexedCell newIndexedCell = null)
        {
            return Resolutions.ResolutionFactory.Create(ResultWorkbook.GetIndexedCell(cellIndex),
                                                        CustomWorkbook.GetIndexedCell(cellIndex),
                                                        originalIndexedCell, CustomWorkbook.GetIndexedCell(cellIndex),
                                                        newIndexedCell, null);
        }

        void ExtrapolateExistingRows(string worksheetName, Dictionary<string, List<string>> updatedRowNames)
        {
            // The updated-rows map must hold an entry for every diffed worksheet, or the indexer
            // throws.
            foreach (string rowName in updatedRowNames[worksheetName])
            {
                // Rows missing from the result, custom or new workbook are skipped; the original
                // workbook is not checked.
                if (!CheckNameExistsInRequiredWorkbooks(rowName))
                    continue;
                
                foreach (List<Period> periods in LanvoraAndCustomPeriodSets)
                {
                    foreach (Period period in periods)
                    {
                        // The comparable period depends on the target's own group, the prior sets
                        // and the custom workbook's most recent period.
                        Period comparablePeriod = GetComparablePeriod(period, periods, PriorSubyearSets,
                                                                      CustomWorkbook.MrqPeriod);
                        MergeDecision mergeDecision = GetMergeDecision(period, rowName, comparablePeriod, PreserveDrivers,
                                                                       CustomWorkbook, OriginalWorkbook, NewWorkbook);
                        Resolutions.Add(CreateCellResolutionGivenMergeDecision(mergeDecision, rowName, period,
                                                                               comparablePeriod));
                    }
                }
            }
        }

        bool CheckNameExistsInRequiredWorkbooks(string rowName)
        {
            return ResultWorkbook.Workbook.CheckNameExists(rowName) && CustomWorkbook.Workbook.CheckNameExists(rowName) &&
                   NewWorkbook.Workbook.CheckNameExists(rowName);
        }

        List<Period> GetLanvoraAndCustomAddedSubyears()
        {
            // Example: new {Q1,Q2,Q3}, custom {Q2,Q3}, original {Q3} gives {Q2}. Intersect and
            // Except also drop duplicates.
            var addedPeriods = PeriodCollectionsHelper.NewForecastedSubyears.
                                                       Intersect(PeriodCollectionsHelper.CustomForecastedSubyears).
                                                       Except(PeriodCollectionsHelper.OriginalForecastedSubyears);
            return addedPeriods.ToList();
        }
    }
}
