/*
 * Extends newly forecasted subyear columns in the result workbook for both custom-added rows and
 * existing updated rows, then settles the annual cell that closes each group of subyears. The
 * constructor runs first and, for each diffed standard worksheet, stores the new-only forecasted
 * subyears, splits them into groups and finds the prior subyear set that serves as the comparison
 * base. The two public Extrapolate methods then walk rows through ExtrapolateRow, which resolves
 * each subyear cell and then the annual cell for each group. Every decision is recorded as a
 * CellResolution in the shared Resolutions collection, and the annual step reads back the subyear
 * resolutions already added there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.MiscUtilities;
using QuavaNix.Construct;
using Updater.CellResolutions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using ToolkitUtilities;
using Updater.Utilities;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.Mods;
using static ToolkitUtilities.LanvoraWorkbookExtensions;


namespace Updater.WorkExtrapolator.ColumnExtrapolation
{
    /// <summary>
    /// Holds per-worksheet period state built once in the constructor and reused by every row
    /// extrapolation.
    /// </summary>
    public class LanvoraSubyearExtrapolator : LanvoraColumns.NewColumnExtrap
    {
        /// <summary>
        /// Built from the column manager of the worksheet named "Model" and used only by
        /// UseDriversFromComparablePeriods to test whether a cell is a driver.
        /// </summary>
        private readonly DriverDeterminer driverDeterminer;

        /// <summary>
        /// Forecasted subyears present in the new period collections but not in the custom ones,
        /// keyed by worksheet name; an empty list means the worksheet has nothing to extrapolate.
        /// </summary>
        public Dictionary<string, List<Period>> NewOnlyForecastedSubyears { get; } =
            new Dictionary<string, List<Period>>();

        /// <summary>
        /// The new-only subyears for each worksheet, split with SubyearsInGroup; each inner list is
        /// handled as one group whose annual period comes from GetNextAnnual.
        /// </summary>
        private Dictionary<string, List<List<Period>>> NewPeriodSets { get; } =
            new Dictionary<string, List<List<Period>>>();

        /// <summary>
        /// The subyear set taken as the comparison base for each worksheet; it drives the choice of
        /// extrapolation method and the prior subyear sums.
        /// </summary>
        private Dictionary<string, List<Period>> PriorSubyearSet { get; } =
            new Dictionary<string, List<Period>>();

        public LanvoraSubyearExtrapolator(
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
            // NewPeriodSets and PriorSubyearSet get entries only when a worksheet has new-only
            // subyears, and both Extrapolate methods skip worksheets whose list is empty, so their
            // later lookups find a key.
            foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                var resultWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);

                // Only the first worksheet named "Model" sets the determiner; other worksheets do
                // not replace it.
                if (driverDeterminer == null && worksheetName == "Model")
                    driverDeterminer = new DriverDeterminer(resultWorksheet.ColumnManager);

                NewOnlyForecastedSubyears.Add(worksheetName, GetNewOnlyForecastedSubyearPeriods(worksheetName));

                if (resultWorksheet != null && NewOnlyForecastedSubyears[worksheetName] != null &&
                    NewOnlyForecastedSubyears[worksheetName].Any())
                {
                    // If SubyearsInGroup were 4 and eight new quarters were found, the split would
                    // give two groups of four, each finished by its own annual cell.
                    NewPeriodSets.Add(worksheetName, SplitList(NewOnlyForecastedSubyears[worksheetName],
                        SubyearsInGroup));

                    PriorSubyearSet.Add(worksheetName, GetPriorSubyearSet(false, OriginalWorkbook.MrqPeriod, NewMrqPeriod,
                        PeriodCollectionsHelper.OriginalPeriods,
                        PeriodCollectionsHelper.CustomPeriods, PeriodCollectionsHelper.NewPeriods,
                        resultWorksheet.ColumnManager.PeriodHeaders.Keys.ToList()));

                    // Throws when no prior subyear set was found, because the extrapolation method
                    // and the sums cannot be worked out without it.
                    CheckPriorSubyearSetExists(worksheetName);
                }
            }
        }

        /// <summary>
        /// Runs only after construction; each added row in a worksheet that has new subyears is
        /// extrapolated on the custom-row path.
        /// </summary>
        public void ExtrapolateCustomRowsToNewSubyears()
        {
            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                // Skips worksheets with no new-only subyears, which also keeps the NewPeriodSets
                // and PriorSubyearSet lookups on keys that exist.
                if (!NewOnlyForecastedSubyears[worksheetName].Any()) continue;

                foreach (AddedRowMod addedRow in CustomChanges.WorksheetDetectedChanges[worksheetName].AddedRows.Values)
                    ExtrapolateRow(addedRow.RowName, worksheetName, true);
            }
        }

        /// <summary>
        /// updatedRowNames must have an entry for every diffed worksheet that has new subyears;
        /// those rows go down the merge-decision path.
        /// </summary>
        public void ExtrapolateExistingRowsToNewSubyears(Dictionary<string, List<string>> updatedRowNames)
        {
            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                if (!NewOnlyForecastedSubyears[worksheetName].Any()) continue;

                foreach (string rowName in updatedRowNames[worksheetName])
                    ExtrapolateRow(rowName, worksheetName, false);
            }
        }

        /// <summary>
        /// Copies formatting and comments from the custom comparable cell, then resolves in three
        /// cases: an empty source, a formula source taken as it is, or a constant that is spread
        /// across the subyears.
        /// </summary>
        internal CellResolution HandleCustomRowCell(
            ResultIndexedCell targetIndexedCell,
            CustomIndexedCell sourceIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            NewIndexedCell newTargetIndexedCell,
            SubyearExtrapolation extrapMethod,
            Period annualPeriod
        )
        {
            CellCommentHandler.DuplicateFormattingAndComments(targetIndexedCell.Cell, sourceIndexedCell.Cell);

            // For an empty source no cell context is passed, and true is given in the position
            // where HandleCustomRowConstantCell passes its extrapFailed flag.
            if (sourceIndexedCell.Cell.Value == null)
                return Resolutions.ResolutionFactory.Create(targetIndexedCell, sourceIndexedCell, null, null,
                    null, null, null, null, false, true);

            if (sourceIndexedCell.Cell.HasFormula)
                return Resolutions.ResolutionFactory.Create(
                    targetIndexedCell,
                    sourceIndexedCell,
                    originalIndexedCell,
                    sourceIndexedCell,
                    newTargetIndexedCell
                );

            return HandleCustomRowConstantCell(
                targetIndexedCell,
                sourceIndexedCell,
                originalIndexedCell,
                newTargetIndexedCell,
                extrapMethod,
                annualPeriod
            );
        }

        /// <summary>
        /// Set difference of period lists: a subyear already forecast in the custom workbook is
        /// never extrapolated again; the result is the same for every worksheet name.
        /// </summary>
        private List<Period> GetNewOnlyForecastedSubyearPeriods(string worksheetName)
        {
            return PeriodCollectionsHelper.NewForecastedSubyears.Except(PeriodCollectionsHelper.CustomForecastedSubyears).ToList();
        }

        /// <summary>
        /// Picks one extrapolation method per row from the prior subyear set and the annual period
        /// that follows it, then applies it to each group in order.
        /// </summary>
        private void ExtrapolateRow(string rowName, string worksheetName, bool isCustomAddedRow)
        {
            SubyearExtrapolation extrapolationMethod = GetRowSubyearMethod(rowName,
                GetNextAnnual(PriorSubyearSet[worksheetName]), PriorSubyearSet[worksheetName], CustomWorkbook);

            foreach (List<Period> periodSet in NewPeriodSets[worksheetName])
            {
                // Subyears must be resolved before the annual cell, because both
                // SubyearsContainsConstants and the annual step read the subyear resolutions added
                // here.
                UpdateAddedSubyears(rowName, worksheetName, extrapolationMethod, periodSet, isCustomAddedRow);

                UpdateAnnualCell(rowName, worksheetName, GetNextAnnual(periodSet),
                    SubyearsContainsConstants(rowName, periodSet, extrapolationMethod), extrapolationMethod);
            }
        }

        /// <summary>
        /// True only for Repeat or Evenly when at least one subyear in the group was resolved by
        /// taking a custom cell that holds a constant value and not a formula.
        /// </summary>
        private bool SubyearsContainsConstants(
            string rowName,
            List<Period> periods,
            SubyearExtrapolation extrapMethod
        )
        {
            if (extrapMethod != SubyearExtrapolation.Repeat && extrapMethod != SubyearExtrapolation.Evenly) return false;
            foreach (var column in periods.Cast<Column>())
            {
                var index = new CellIndex(rowName, column);
                // Subyears with no resolution yet are skipped rather than read.
                if (!Resolutions.Contains(index)) continue;
                CellResolution resolution = Resolutions[index];
                if (resolution.TakingCustom &&
                    !resolution.SourceIndexedCell.Cell.HasFormula &&
                    resolution.SourceIndexedCell.Cell.Value != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For each period in the group, reads the original and custom cells at the comparable
        /// period and the new and result cells at the target period, then adds one resolution for
        /// the target.
        /// </summary>
        private void UpdateAddedSubyears(
            string rowName,
            string worksheetName,
            SubyearExtrapolation extrapolationMethod,
            List<Period> targetPeriodSet,
            bool isCustomAddedRow
        )
        {
            foreach (Period annual in targetPeriodSet)
            {
                Period comparablePeriod = GetComparablePeriod(annual, targetPeriodSet, PriorSubyearSet[worksheetName],
                    CustomWorkbook.MrqPeriod);
                OriginalIndexedCell originalIndexedCell = OriginalWorkbook.GetIndexedCell(rowName, comparablePeriod);

                var newTargetIndexedCell = NewWorkbook.GetIndexedCell(rowName, annual);

                var resultTargetIndexedCell = ResultWorkbook.GetIndexedCell(rowName, annual);
                CustomIndexedCell customComparableIndexedCell =
                    CustomWorkbook.GetIndexedCell(rowName, comparablePeriod);

                // Added custom rows have no new-workbook counterpart to merge with, so they skip
                // the merge decision.
                if (isCustomAddedRow)
                    Resolutions.Add(HandleCustomRowCell(
                        resultTargetIndexedCell,
                        customComparableIndexedCell,
                        originalIndexedCell,
                        newTargetIndexedCell,
                        extrapolationMethod,
                        GetNextAnnual(targetPeriodSet)
                    ));
                else
                {
                    // Existing rows compare the custom and original comparable cells with the new
                    // target to decide which side wins.
                    MergeDecision mergeDecision = GetMergeDecision(customComparableIndexedCell, originalIndexedCell,
                        newTargetIndexedCell);
                    HandleMergeDecision(
                        mergeDecision,
                        extrapolationMethod,
                        resultTargetIndexedCell,
                        customComparableIndexedCell,
                        originalIndexedCell,
                        GetNextAnnual(targetPeriodSet),
                        isCustomAddedRow
                    );
                }
            }
        }

        /// <summary>
        /// Spreads a constant from the custom workbook's annual cell over the subyears; without a
        /// prior subyear sum in the custom workbook or a numeric annual value, the extrapolation
        /// fails and the override stays NaN.
        /// </summary>
        private CellResolution HandleCustomRowConstantCell(
            ResultIndexedCell targetIndexedCell,
            CustomIndexedCell sourceIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            NewIndexedCell newTargetIndexedCell,
            SubyearExtrapolation extrapMethod,
            Period annualPeriod
        )
        {
            var extrapFailed = false;
            CellComment cellComment = null;

            var overrideValue = double.NaN;

            // The annual value is read from the custom workbook at the annual period of the group,
            // not at the subyear being filled.
            var annualValue = GetCellDoubleValue(CustomWorkbook.GetCell(sourceIndexedCell.RowName, annualPeriod));

            if (CalculateSubyearSetSum(sourceIndexedCell.RowName, PriorSubyearSet[sourceIndexedCell.Cell.Worksheet.Name], CustomWorkbook) !=
                null && !double.IsNaN(annualValue))
            {
                if (extrapMethod == SubyearExtrapolation.Repeat)
                {
                    overrideValue = annualValue;
                    cellComment = CellComments.ValueBasedOnOriginalAnnualValue;
                }
                else if (extrapMethod == SubyearExtrapolation.Evenly)
                {
                    // Evenly divides the annual by the number of subyears per group for the
                    // target's period type; if that returns 4, an annual of 400 gives 100 per
                    // subyear, whereas Repeat would give 400 in each.
                    overrideValue = annualValue / PeriodGroupingUtilities.GetSubyearsInGroup(((Period)targetIndexedCell.Column).PeriodType);
                    cellComment = CellComments.ValueBasedOnOriginalAnnualValue;
                }
                else
                {
                    // Methods other than Repeat and Evenly cannot be worked out from an annual
                    // value, so the cell is marked for manual update.
                    extrapFailed = true;
                    cellComment = CellComments.CellValueMustBeUpdatedManually;
                }
            }
            else
            {
                // No comment is attached on this failure, unlike the unsupported-method case.
                extrapFailed = true;
            }

            return Resolutions.ResolutionFactory.Create(targetIndexedCell, sourceIndexedCell, originalIndexedCell,
                sourceIndexedCell, newTargetIndexedCell, null, null, cellComment, false, extrapFailed, overrideValue);
        }

        /// <summary>
        /// Copies the custom cell's formatting first, then sends the cell to the custom, new or
        /// conflict handler; any decision other than Custom or New is treated as a conflict.
        /// </summary>
        private void HandleMergeDecision(
            MergeDecision mergeDecision,
            SubyearExtrapolation extrapolationMethod,
            ResultIndexedCell resultIndexedCell,
            CustomIndexedCell customComparableIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            Period annualPeriod,
            bool isCustomAddedRow
        )
        {
            CellCommentHandler.DuplicateFormattingAndComments(resultIndexedCell.Cell, customComparableIndexedCell.Cell);

            // The merge decision's New branch passes the result cell as the source when
            // isCustomAddedRow is false, which holds on every call from UpdateAddedSubyears.
            if (mergeDecision.Equals(MergeDecision.Custom))
                HandleCustomMergeDecision(resultIndexedCell, customComparableIndexedCell, originalIndexedCell,
                    NewWorkbook.GetIndexedCell(resultIndexedCell.IndexedCell));
            else if (mergeDecision.Equals(MergeDecision.New))
                HandleNewMergeDecision(resultIndexedCell, isCustomAddedRow ? (UpdaterIndexedCell)customComparableIndexedCell : resultIndexedCell, originalIndexedCell, customComparableIndexedCell,
                    NewWorkbook.GetIndexedCell(resultIndexedCell.IndexedCell), extrapolationMethod,
                    customComparableIndexedCell.RowName,
                    annualPeriod);
            else
                Resolutions.Add(HandleConflictFormulaCellResolution(
                    NewWorkbook.GetIndexedCell(resultIndexedCell.IndexedCell),
                    customComparableIndexedCell,
                    resultIndexedCell,
                    originalIndexedCell
                ));
        }

        /// <summary>
        /// Takes the custom comparable cell, but a driver value may replace its value; the driver
        /// helper's true or false result is ignored here, so only its comment and override count.
        /// </summary>
        private void HandleCustomMergeDecision(
            ResultIndexedCell resultIndexedCell,
            CustomIndexedCell customComparableIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            NewIndexedCell newIndexedCell
        )
        {
            CellComment cellComment = null;
            double? overrideValue = null;

            UseDriversFromComparablePeriods(resultIndexedCell, customComparableIndexedCell, originalIndexedCell, newIndexedCell, ref cellComment, ref overrideValue);

            Resolutions.Add(Resolutions.ResolutionFactory.Create(resultIndexedCell, customComparableIndexedCell, originalIndexedCell, customComparableIndexedCell, null, null, null, cellComment, overrideValue: overrideValue));
        }

        /// <summary>
        /// Formula sources are resolved directly; constants are rebuilt from the annual value or,
        /// failing that, from driver values, and an empty source gets a resolution with no override
        /// and no failure.
        /// </summary>
        private void HandleNewMergeDecision(
            ResultIndexedCell resultTargetIndexedCell,
            UpdaterIndexedCell sourceIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            CustomIndexedCell customIndexedCell,
            NewIndexedCell newIndexedCell,
            SubyearExtrapolation extrapolationMethod,
            string rowName,
            Period annualPeriod
        )
        {
            if (sourceIndexedCell.Cell.HasFormula)
            {
                Resolutions.Add(Resolutions.ResolutionFactory.Create(
                    resultTargetIndexedCell,
                    sourceIndexedCell,
                    originalIndexedCell,
                    customIndexedCell,
                    newIndexedCell
                ));
                return;
            }

            CellComment cellComment = null;
            var extrapolationFailed = false;
            double? overrideValue = null;
            
            // The annual value comes from the custom workbook, while the prior subyear sum below
            // is taken from the result workbook, unlike the custom-row path which sums the custom
            // workbook.
            var annualValue = GetCellDoubleValue(CustomWorkbook.GetCell(rowName, annualPeriod));
            var priorSubyearValue = CalculateSubyearSetSum(rowName, PriorSubyearSet[customIndexedCell.Cell.Worksheet.Name],
                ResultWorkbook);

            if (sourceIndexedCell.Cell.Value != null)
            {
                // Repeat and Evenly work as in HandleCustomRowConstantCell, but only when both the
                // annual value and the prior sum exist.
                if (!double.IsNaN(annualValue) && priorSubyearValue != null)
                {
                    if (extrapolationMethod == SubyearExtrapolation.Repeat)
                    {
                        overrideValue = annualValue;
                    }
                    else if (extrapolationMethod == SubyearExtrapolation.Evenly)
                    {
                        overrideValue =
                            annualValue / PeriodGroupingUtilities.GetSubyearsInGroup(((Period)resultTargetIndexedCell.Column).PeriodType);
                    }
                    else
                    {
                        extrapolationFailed = true;
                        cellComment = CellComments.CellValueMustBeUpdatedManually;
                    }
                }
                else
                {
                    // Without an annual value or prior sum, the driver helper decides; a false
                    // result marks the extrapolation failed.
                    if (!UseDriversFromComparablePeriods(resultTargetIndexedCell, customIndexedCell, originalIndexedCell, newIndexedCell, ref cellComment, ref overrideValue))
                        extrapolationFailed = true;
                }
            }

            Resolutions.Add(Resolutions.ResolutionFactory.Create(
                resultTargetIndexedCell,
                sourceIndexedCell,
                originalIndexedCell,
                customIndexedCell,
                newIndexedCell,
                null,
                null,
                cellComment,
                false,
                extrapolationFailed,
                overrideValue
            ));
        }

        /// <summary>
        /// Returns true when the cell needs no further handling or a driver value was chosen, and
        /// false when extrapolation should be treated as failed; the comment and override change
        /// only on the driver branch near the end.
        /// </summary>
        private bool UseDriversFromComparablePeriods(ResultIndexedCell resultTargetIndexedCell, CustomIndexedCell customIndexedCell, OriginalIndexedCell originalIndexedCell, NewIndexedCell newIndexedCell, ref CellComment targetCellComment, ref double? overrideValue)
        {
            // Annual periods of the original and new columns, used below to check whether either
            // workbook already holds a numeric annual value.
            var priorIdentifierString = originalIndexedCell.Column.ColumnManager.GetPeriodByIdentifierString(originalIndexedCell.Column.Identifier).AnnualPeriod;
            var newIdentifierString = newIndexedCell.Column.ColumnManager.GetPeriodByIdentifierString(newIndexedCell.Column.Identifier).AnnualPeriod;

            // Both the original and the custom identifiers are resolved through the new workbook's
            // column manager, so all three cells share one period mapping.
            var originalPeriod = newIndexedCell.Column.ColumnManager.GetPeriodByIdentifierString(originalIndexedCell.Column.Identifier);
            var customPeriod = newIndexedCell.Column.ColumnManager.GetPeriodByIdentifierString(customIndexedCell.Column.Identifier);

            // An actual (non-forecast) original period with a driver cell and no numeric result
            // value at the custom period counts as handled, and no override is set.
            if (!originalPeriod.IsForecastPeriod &&
                driverDeterminer.IsDriver(newIndexedCell.Cell) &&
                double.IsNaN(ResultWorkbook.GetCell(newIndexedCell.RowName, customPeriod).GetCellDoubleValue()))
                return true;

            // A numeric annual value in either the new or the original workbook means the subyear
            // should not be filled from drivers.
            if (!double.IsNaN(NewWorkbook.GetCell(newIndexedCell.RowName, newIdentifierString).GetCellDoubleValue())) return false;
            if (!double.IsNaN(OriginalWorkbook.GetCell(originalIndexedCell.RowName, priorIdentifierString).GetCellDoubleValue()))
                return false;

            if (newIndexedCell.Column is not Period newRelativePeriod)
                return false;

            // Both the new and the custom cells must be drivers before a value is copied.
            if (!driverDeterminer.IsDriver(newIndexedCell.Cell) ||
                !driverDeterminer.IsDriver(customIndexedCell.Cell)) return false;

            var relativePeriod = newRelativePeriod;
            // By default the override is the new workbook's driver value.
            overrideValue = GetCellDoubleValue(newIndexedCell.Cell);

            // With PreserveDrivers the custom driver value wins, a comment names the period it
            // came from, and the result cell is filled orange.
            if (PreserveDrivers)
            {
                relativePeriod = (Period)customIndexedCell.Column;
                overrideValue = GetCellDoubleValue(customIndexedCell.Cell);

                var commentText = $"Driver value copied from {relativePeriod.PeriodString}.";

                targetCellComment =
                    new CellComment(commentText, 2.7, false);

                resultTargetIndexedCell.Cell.InteriorColor = System.Drawing.Color.Orange;
            }

            return true;
        }

        /// <summary>
        /// Adds the annual cell's resolution after the subyears of its group; a resolution for that
        /// annual index must already be in Resolutions, because it is read and not created.
        /// </summary>
        private void UpdateAnnualCell(
            string rowName,
            string worksheetName,
            Period annualPeriod,
            bool subyearsContainsConstants,
            SubyearExtrapolation extrapMethod
        )
        {
            var index = new CellIndex(rowName, annualPeriod);
            Resolutions.Add(GetAnnualCellResolution(index, worksheetName, subyearsContainsConstants, extrapMethod));
        }

        private CellResolution GetAnnualCellResolution(
            CellIndex index,
            string worksheetName,
            bool subyearsContainsConstants,
            SubyearExtrapolation extrapMethod
        )
        {
            // The annual cell's existing resolution decides the path: taking custom rebuilds it,
            // otherwise only formatting is copied and the same resolution is returned.
            var currentResolution = Resolutions[index];
            // Finds the annual period just before this one in the custom worksheet, which may be
            // null.
            var previousAnnual = CustomWorkbook.GetStandardWorksheet(worksheetName).ColumnManager
                .GetRelativePeriod(PeriodRelation.Before, currentResolution.CellIndex.Column as Period);

            if (currentResolution.TakingCustom)
                return HandleCustomAnnual(previousAnnual, currentResolution, subyearsContainsConstants, extrapMethod);

            HandleNewAnnualCellFormatting(previousAnnual, currentResolution.TargetIndexedCell, index.RowName);
            return currentResolution;
        }

        /// <summary>
        /// Parses a constant custom annual value into the override, and when the previous annual is
        /// also forecast in the custom workbook, defers to the comparable-annual handler.
        /// </summary>
        private CellResolution HandleCustomAnnual(
            Period previousAnnual,
            CellResolution currentResolution,
            bool subyearsContainsConstants,
            SubyearExtrapolation extrapMethod
        )
        {
            CellComment cellComment = null;
            var overrideValue = double.NaN;

            UpdaterIndexedCell cell = currentResolution.SourceIndexedCell;

            // Formula cells keep NaN through short-circuiting; if parsing fails the out value
            // becomes 0, so it is reset to NaN. For example "12.5" gives 12.5 and "n/a" gives NaN.
            if (!cell.Cell.HasFormula && cell.Cell.Value != null && !double.TryParse(cell.Cell.Value.ToString(), out overrideValue)) overrideValue = double.NaN;

            // A previous annual later than the custom MrqPeriod is itself forecast, so its cell
            // can serve as the template.
            if (previousAnnual != null && previousAnnual > CustomWorkbook.MrqPeriod)
            {
                return HandleCustomAnnualWithComparableAnnual(previousAnnual, subyearsContainsConstants, cell, currentResolution.TargetIndexedCell,
                    extrapMethod, cellComment, overrideValue);
            }

            // A NaN override here means the annual contents could not be carried over, so the cell
            // is marked as not updatable.
            if (double.IsNaN(overrideValue)) cellComment = CellComments.UnableToUpdateCellContents;

            return Resolutions.ResolutionFactory.Create(currentResolution.TargetIndexedCell, cell, null,
                CustomWorkbook.GetIndexedCell(cell.IndexedCell), currentResolution.NewIndexedCell, null, null,
                cellComment, false, false, overrideValue);
        }

        /// <summary>
        /// Copies formatting from the previous custom annual only when the custom workbook defines
        /// a name for the row that refers to a range and a previous annual exists.
        /// </summary>
        private void HandleNewAnnualCellFormatting(Period previousAnnual, ResultIndexedCell targetCell, string rowName)
        {
            if (!(CustomWorkbook.NamesManager.GetName(rowName)?.RefersToRange is null) && previousAnnual != null)
            {
                CustomIndexedCell prevAnnualCell =
                    GetPreviousCustomForecastedAnnual(previousAnnual, CustomWorkbook, rowName);
                if (prevAnnualCell != null)
                    CellCommentHandler.DuplicateFormattingAndComments(targetCell.Cell, prevAnnualCell.Cell);
            }
        }

        /// <summary>
        /// Uses the previous forecasted annual in the custom workbook as the source, so its formula
        /// or formatting carries into the new annual, and keeps the parsed constant only when that
        /// source has no formula.
        /// </summary>
        private CellResolution HandleCustomAnnualWithComparableAnnual(
            Period previousAnnual,
            bool subyearsContainsConstants,
            UpdaterIndexedCell sourceIndexedCell,
            ResultIndexedCell targetIndexedCell,
            SubyearExtrapolation extrapMethod,
            CellComment cellComment,
            double overrideValue
        )
        {
            // Throws if the source cell is not from a workbook of the same type as the custom
            // workbook, or if no cell exists at the previous annual.
            var previousAnnualCell =
                GetPreviousCustomForecastedAnnual(previousAnnual, sourceIndexedCell.UpdaterWorkbook,
                    sourceIndexedCell.RowName);

            CellCommentHandler.DuplicateFormattingAndComments(targetIndexedCell.Cell, previousAnnualCell.Cell);

            // When the custom annual had a value or formula and some subyears were filled with
            // constants by Repeat or Evenly, the comment records that the annual fed the subyear
            // values.
            if ((sourceIndexedCell.Cell.Value != null || sourceIndexedCell.Cell.HasFormula) &&
                subyearsContainsConstants)
            {
                if (extrapMethod == SubyearExtrapolation.Repeat || extrapMethod == SubyearExtrapolation.Evenly)
                    cellComment = CellComments.CellValueUsedToFillSubyearValues;
            }

            return Resolutions.ResolutionFactory.Create(
                targetIndexedCell,
                previousAnnualCell,
                null,
                CustomWorkbook.GetIndexedCell(sourceIndexedCell.IndexedCell),
                null,
                null,
                null,
                cellComment,
                overrideValue: ShouldUseOverrideValue(previousAnnualCell, overrideValue) ? overrideValue : null
            );
        }

        /// <summary>
        /// True only when the template annual is a constant cell and a numeric override was parsed;
        /// otherwise the override passed is null.
        /// </summary>
        private bool ShouldUseOverrideValue(CustomIndexedCell previousAnnualCell, double overrideValue)
        {
            return !previousAnnualCell.Cell.HasFormula && !double.IsNaN(overrideValue);
        }

        private CustomIndexedCell GetPreviousCustomForecastedAnnual(Period previousAnnual,
            UpdaterWorkbook updaterWorkbook, string rowName)
        {
            // Only cells from a workbook of the custom workbook's type are accepted, because the
            // lookup below always uses CustomWorkbook.
            if (!updaterWorkbook.SameTypeAs(CustomWorkbook))
                throw new ArgumentException("The provided cell must be from the custom workbook.");

            CustomIndexedCell cell = CustomWorkbook.GetIndexedCell(rowName, previousAnnual);

            if (cell != null)
                return cell;

            throw new Exception("Cannot find header cell for retrieved Period. This was likely caused by " +
                                "the column managers not being properly synced.");
        }

        /// <summary>
        /// Throws a bare exception when the worksheet's prior subyear set is empty.
        /// </summary>
        private void CheckPriorSubyearSetExists(string worksheetName)
        {
            if (!PriorSubyearSet[worksheetName].Any())
                throw new Exception();
        }
    }
}
