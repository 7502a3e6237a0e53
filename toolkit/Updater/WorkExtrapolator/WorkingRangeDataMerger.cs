/*
 * Merges edits found in the custom workbook into the result workbook, weighing each edited cell
 * against the original and new workbooks. Run works in three steps that must stay in this order.
 * First it walks every modified named row of each diffed worksheet, turning each cell edit into a
 * resolution or a queued per-row conflict, and records each handled row. Then it resolves the
 * queued conflicts row by row. Last, it writes formulas into user-added annual columns for the
 * recorded rows only. CellDiffer is swapped per worksheet during the first step, and UpdatedRows
 * carries the first step's rows into the last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using QuavaNix.RelationalTranslating.Constructs;
using ToolkitUtilities;
using ToolkitUtilities.Constructs;
using ToolkitUtilities.Extensions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using WorkbookDiffer.Constructs.Mods;
using WorkbookDiffer.Constructs.WorkbookDifferCells;
using XlInterface;

namespace Updater.WorkExtrapolator
{
    /// <summary>
    /// Instances hold per-run state in their collections, so each merge needs its own instance.
    /// </summary>
    public class WorkingRangeDataMerger
    {
        /// <summary>
        /// Column-letter text that ContainsMaxColumnRangeReferences looks for inside column A
        /// formulas; finding it makes HandleTitleColumns replace those formulas with their values.
        /// </summary>
        private const string MaxColumnAddress = "XFD";
        /// <summary>
        /// Column numbers handed to ChangeColumns: 1 moves a row to its title cell, 2 to the cell
        /// used for the stock price row.
        /// </summary>
        private const int ColumnAColumnNumber = 1;
        private const int ColumnBColumnNumber = 2;
        /// <summary>
        /// Both names are looked up only for the "Model" worksheet, to decide whether the stock
        /// price title cell takes the new workbook's cell instead of the custom one.
        /// </summary>
        private const string ValuationToggleName = "MO.ValuationToggle";
        private const string SharecountEopDiluted = "MO_SCA_ShareCount_EoP_Diluted";

        private readonly UpdaterWorkbookContainer workbookContainer;
        private readonly Resolutions resolutions;
        private readonly PeriodCollectionsHelper periodCollectionsHelper;
        private readonly ConflictCellsHelper conflictCellsHelper;
        private readonly CustomWorkbookDetectedChanges customChanges;

        /// <summary>
        /// Passed through to MergeFactory and CustomColumnExtrap.GetMergeDecision; this class does
        /// not read it itself.
        /// </summary>
        private readonly bool preserveDrivers;
        /// <summary>
        /// Passed to CreateMergeItem and also decides whether added non-forecast columns absent
        /// from the original skip the comparable-FY lookup.
        /// </summary>
        private readonly bool preserveCustomColumns;

        /// <summary>
        /// Filled only for rows of the "Model" worksheet, one entry per outdated period that has
        /// both a modification and a cell in the result workbook.
        /// </summary>
        public List<ComparisonCell> ComparisonCells { get; } = new List<ComparisonCell>();
        /// <summary>
        /// Keyed by the custom cell's row name so ResolveConflicts can hand a whole row's conflicts
        /// to the merge client together.
        /// </summary>
        public Dictionary<string, List<ConflictCell>> CellsToConflict { get; set; } =
            new Dictionary<string, List<ConflictCell>>();
        /// <summary>
        /// Cells at outdated periods are not merged here; they are only gathered for callers to
        /// process.
        /// </summary>
        public List<OutdatedCell> OutdatedCellsToIterate { get; } = new List<OutdatedCell>();
        /// <summary>
        /// UpdatedRowNames and UpdatedRows are keyed by worksheet and filled together in
        /// HandleRowWithMods; Dictionary.Add throws if the same row name is handled twice on one
        /// worksheet.
        /// </summary>
        public Dictionary<string, List<string>> UpdatedRowNames { get; } = new Dictionary<string, List<string>>();
        private Dictionary<string, Dictionary<string, IRange>> UpdatedRows { get; } = new Dictionary<string, Dictionary<string, IRange>>();

        /// <summary>
        /// The MRQ values and their comparison are fixed at construction and drive which columns
        /// HandleMod treats as past, outdated or later.
        /// </summary>
        private Period ResultMrq { get; }
        private Period OldMrq { get; }
        private bool OldAndNewMrqAreSame { get; }

        /// <summary>
        /// Reassigned for each worksheet in BuildResolutionsAndConflicts and read by HandleMod, so
        /// it always diffs the worksheet currently being walked.
        /// </summary>
        private CellDiffer CellDiffer { get; set; }

        /// <summary>
        /// Reads MrqPeriod from the result and original workbooks at once, so both must already be
        /// loaded in the container.
        /// </summary>
        public WorkingRangeDataMerger(UpdaterWorkbookContainer workbookContainer,
            Resolutions resolutions,
            PeriodCollectionsHelper periodCollectionsHelper,
            ConflictCellsHelper conflictCellsHelper,
            CustomWorkbookDetectedChanges customChanges,
            bool preserveDrivers,
            bool preserveCustomColumns = false)
        {
            this.workbookContainer = workbookContainer;
            this.resolutions = resolutions;
            this.periodCollectionsHelper = periodCollectionsHelper;
            this.conflictCellsHelper = conflictCellsHelper;
            this.customChanges = customChanges;
            this.preserveDrivers = preserveDrivers;
            this.preserveCustomColumns = preserveCustomColumns;
            ResultMrq = workbookContainer.ResultWorkbook.MrqPeriod;
            OldMrq = workbookContainer.OriginalWorkbook.MrqPeriod;
            OldAndNewMrqAreSame = ResultMrq == OldMrq;
        }

        /// <summary>
        /// A second call on the same instance throws, because BuildResolutionsAndConflicts adds the
        /// same worksheet keys again.
        /// </summary>
        public void Run()
        {
            BuildResolutionsAndConflicts();
            ResolveConflicts();
            ExtrapolateFormulasOnAddedColumns();
        }

        /// <summary>
        /// Takes the last original period and throws unless it is non-null and is a column header
        /// in both the result and custom worksheets; Last() itself throws on an empty period list.
        /// </summary>
        internal Period GetLastCommonPeriod(string worksheetName)
        {
            Period result = periodCollectionsHelper.OriginalPeriods.Last();
            if (result == null || !workbookContainer.ResultWorkbook.GetColumnManagerByWorksheet(worksheetName)
                .ColumnHeaders.ContainsKey(result) ||
                !workbookContainer.CustomWorkbook.GetColumnManagerByWorksheet(worksheetName)
                    .ColumnHeaders.ContainsKey(result))
            {
                throw new Exception();
            }

            return result;
        }

        /// <summary>
        /// Conflicts are resolved per row, and every resolution the client returns is appended, so
        /// a row may yield any number of resolutions.
        /// </summary>
        private void ResolveConflicts()
        {
            foreach (List<ConflictCell> conflicts in CellsToConflict.Values)
            {
                List<Updater.CellResolutions.CellResolution> rowResolutions =
                    conflictCellsHelper.MergeConflictClient.ResolveRowConflicts(conflicts);
                foreach (Updater.CellResolutions.CellResolution resolution in rowResolutions)
                {
                    resolutions.Add(resolution);
                }
            }
        }

        /// <summary>
        /// Both row maps get an entry for every diffed worksheet, even when the new workbook lacks
        /// that worksheet, so the extrapolation step finds an empty map instead of a missing key; a
        /// repeated worksheet name throws.
        /// </summary>
        private void BuildResolutionsAndConflicts()
        {
            foreach (string worksheetName in customChanges.StandardWorksheetsDiffed)
            {
                UpdatedRowNames.Add(worksheetName, new List<string>());
                UpdatedRows.Add(worksheetName, new Dictionary<string, IRange>());
                CellDiffer = new CellDiffer(workbookContainer.CustomWorkbook.GetStandardWorksheet(worksheetName),
                    workbookContainer.OriginalWorkbook.GetStandardWorksheet(worksheetName));

                StandardWorksheet newStandardWorksheet = workbookContainer.NewWorkbook.GetStandardWorksheet(worksheetName);

                // The indexer throws if the detected changes hold no entry for a diffed worksheet
                // name.
                CustomWorksheetDetectedChanges worksheetChanges = customChanges.WorksheetDetectedChanges[worksheetName];
                // Without the worksheet in the new workbook there is nothing to compare edits
                // against, so its rows are skipped.
                if (newStandardWorksheet != null)
                {
                    foreach (RowModification rowModification in worksheetChanges.ExistingRowMods.Values)
                    {
                        // A row is handled only when its name exists in the result workbook and
                        // resolves to a range; other modified rows are silently skipped.
                        if (workbookContainer.ResultWorkbook.NamesManager.CheckNameExists(rowModification.RowName))
                        {
                            IRange lanvoraRow = workbookContainer.ResultWorkbook.NamesManager
                                .GetName(rowModification.RowName)
                                ?.RefersToRange;
                            if (lanvoraRow != null)
                            {
                                HandleRowWithMods(lanvoraRow, rowModification, newStandardWorksheet);
                                // Grouping is copied from the first modification's custom cell,
                                // which, like HandleRowWithMods, assumes every row modification
                                // holds at least one cell.
                                RangeFormatter.MatchRowGrouping(
                                    rowModification.Modifications.Values.First().ModifiedCell
                                        .Cell,
                                    lanvoraRow);
                                // Comparison cells are collected for the "Model" worksheet only.
                                if (worksheetName == "Model")
                                {
                                    AddComparisonCellsFromOutdatedPeriods(lanvoraRow, rowModification);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each outdated period's modification with the matching result cell; periods lacking
        /// either one are skipped.
        /// </summary>
        private void AddComparisonCellsFromOutdatedPeriods(IRange lanvoraRow,
            RowModification rowModification)
        {
            foreach (Period outdatedPeriod in customChanges.OutdatedPeriods)
            {
                ResultIndexedCell targetCell = GetTargetCell(lanvoraRow, outdatedPeriod);
                if (targetCell != null && rowModification.Modifications.ContainsKey(outdatedPeriod))
                {
                    ComparisonCells.Add(new ComparisonCell(rowModification.Modifications[outdatedPeriod],
                        targetCell.Cell));
                }
            }
        }

        /// <summary>
        /// Title cells are handled before any cell edit, then each edited column is merged, and
        /// only afterwards is the row recorded for the extrapolation step.
        /// </summary>
        private void HandleRowWithMods(IRange lanvoraRow, RowModification rowModification,
            StandardWorksheet newStandardWorksheet)
        {
            Dictionary<Column, CellDiff> modifications = rowModification.Modifications;
            var first = modifications.First();
            HandleTitleColumns(first.Value.ModifiedCell.Cell, lanvoraRow,
                workbookContainer.NewWorkbook.NamesManager
                    .GetName(rowModification.RowName)
                    ?.RefersToRange,
                workbookContainer.OriginalWorkbook.NamesManager
                    .GetName(rowModification.RowName)
                    ?.RefersToRange,
                newStandardWorksheet.Name);
            foreach (CellDiff cellDiff in modifications.Values)
            {
                HandleMod(lanvoraRow, cellDiff, newStandardWorksheet);
            }

            UpdatedRows[newStandardWorksheet.Name].Add(rowModification.RowName, lanvoraRow);
            UpdatedRowNames[newStandardWorksheet.Name].Add(rowModification.RowName);
        }

        /// <summary>
        /// Does two independent things: freezes column A title cells whose formulas reference the
        /// max column, and adds a resolution for the stock price row's column B cell.
        /// </summary>
        private void HandleTitleColumns(IRange customRange, IRange targetRow, IRange newRow, IRange originalRow,
            string worksheetName)
        {
            IRange customTitleCell = customRange.ChangeColumns(ColumnAColumnNumber);
            IRange targetTitleCell = targetRow.ChangeColumns(ColumnAColumnNumber);
            IRange newTitleCell = newRow.ChangeColumns(ColumnAColumnNumber);
            IRange originalTitleCell = originalRow.ChangeColumns(ColumnAColumnNumber);
            string customFormula = customTitleCell.Formula?.ToString();
            string targetFormula = targetTitleCell.Formula?.ToString();
            // A match in either the custom or the target formula freezes all four title cells, and
            // formatting and comments are then duplicated between the target and custom title
            // cells.
            if ((customFormula != null && ContainsMaxColumnRangeReferences(customFormula)) ||
                (targetFormula != null && ContainsMaxColumnRangeReferences(targetFormula)))
            {
                AssignValueAndClearFormula(customTitleCell);
                AssignValueAndClearFormula(targetTitleCell);
                AssignValueAndClearFormula(newTitleCell);
                AssignValueAndClearFormula(originalTitleCell);
                CellCommentHandler.DuplicateFormattingAndComments(targetTitleCell, customTitleCell, false);
            }

            // The stock price row is matched by worksheet name and row number, not by range
            // identity.
            if (IsStockPriceRow(targetRow, workbookContainer.ResultWorkbook.NamesManager))
            {
                ColumnManager customColumnManager = GetColumnManagerForWorksheetWithStockPriceRow(workbookContainer
                    .CustomWorkbook);
                ColumnManager resultColumnManager = GetColumnManagerForWorksheetWithStockPriceRow(workbookContainer.ResultWorkbook);
                // Without a column manager for the stock price row in either workbook, no
                // resolution is created.
                if (customColumnManager == null || resultColumnManager == null)
                {
                    return;
                }

                CellIndex customCellIndex = GetStockPriceRowColumnBCellIndex(customRange, customColumnManager);
                CellIndex resultCellIndex = GetStockPriceRowColumnBCellIndex(targetRow, resultColumnManager);

                CustomIndexedCell customIndexedCell = new CustomIndexedCell(customCellIndex,
                    workbookContainer.CustomWorkbook);
                ResultIndexedCell resultIndexedCell = new ResultIndexedCell(resultCellIndex,
                    workbookContainer.ResultWorkbook);
                // The new workbook's cell is found through the result cell's index, so it points
                // to the same row and column title in the new workbook.
                NewIndexedCell newIndexedCell = new NewIndexedCell(resultCellIndex, workbookContainer.NewWorkbook);

                // By default the result cell takes the custom cell; only the "Model" case below
                // can switch it to the new workbook's cell.
                UpdaterIndexedCell correctForecast = customIndexedCell;

                if (worksheetName == "Model")
                {
                    IRange valuationToggleCell =
                        workbookContainer.ResultWorkbook.Workbook.GetRangeByName(ValuationToggleName);
                    // Switches to the new cell only when the new workbook defines the share count
                    // name, the custom workbook does not, and the result cell's address equals the
                    // valuation toggle cell's address, both read with the same GetAddress
                    // arguments.
                    if (workbookContainer.NewWorkbook.Workbook.GetRangeByName(SharecountEopDiluted) != null
                        && workbookContainer.CustomWorkbook.Workbook.GetRangeByName(SharecountEopDiluted) == null
                        && resultIndexedCell.Cell.GetAddress(true, true, false, false) == valuationToggleCell.GetAddress(true, true, false, false))
                    {
                        correctForecast = newIndexedCell;
                    }
                }

                // The remaining three arguments are null: no original, custom or new comparison
                // cells are supplied for this resolution.
                resolutions.Add(resolutions.ResolutionFactory.Create(resultIndexedCell, correctForecast, null, null, null));
            }
        }

        /// <summary>
        /// Builds an index from the fixed stock price row name and a title taken from column B of
        /// the given row.
        /// </summary>
        private CellIndex GetStockPriceRowColumnBCellIndex(IRange range, ColumnManager columnManager)
        {
            return new CellIndex("MO_VA_StockPrice", new Title(range.ChangeColumns(ColumnBColumnNumber), columnManager));
        }

        private ColumnManager GetColumnManagerForWorksheetWithStockPriceRow(UpdaterWorkbook updaterWorkbook)
        {
            return updaterWorkbook.GetColumnMangerByRowName("MO_VA_StockPrice");
        }

        private bool IsStockPriceRow(IRange row, NamesManager namesManager)
        {
            IRange stockPriceRow = namesManager.GetName("MO_VA_StockPrice")?.RefersToRange;
            return stockPriceRow != null
                   && stockPriceRow.Worksheet.Name == row.Worksheet.Name
                   && stockPriceRow.Row == row.Row;
        }

        /// <summary>
        /// Plain substring test on each parsed address, so both "XFD1" and "A1:XFD1" count; a
        /// formula with no parsed addresses returns false.
        /// </summary>
        private bool ContainsMaxColumnRangeReferences(string formula)
        {
            foreach (Match match in AddressParser.GetCellAddresses(formula))
            {
                if (match.ToString().Contains(MaxColumnAddress))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clearing the contents drops the formula, then the value's string form is written back,
        /// so a numeric result is stored as its text; a cell with a null value keeps its formula.
        /// </summary>
        private void AssignValueAndClearFormula(IRange range)
        {
            if (range.Value != null)
            {
                string value = range.Value.ToString();
                range.ClearContents(false);
                range.Value = value;
            }
        }

        /// <summary>
        /// A new MergeFactory is built for every cell edit; columns missing from the new
        /// worksheet's headers produce no merge item at all.
        /// </summary>
        private void HandleMod(IRange lanvoraRow, CellDiff cellDiff, StandardWorksheet newStandardWorksheet)
        {
            MergeFactory factory = new MergeFactory(workbookContainer, resolutions.ResolutionFactory,
                conflictCellsHelper.ConflictCellFactory, preserveDrivers);
            Column column = cellDiff.Column;
            if (newStandardWorksheet.ColumnManager != null && newStandardWorksheet.ColumnManager.ColumnHeaders.ContainsKey(column))
            {
                DifferCell newValueDifferCell = CellDiffer.WorkbookDifferCellFactory(
                    workbookContainer.NewWorkbook.GetIndexedCell(cellDiff.RowName,
                        column), newStandardWorksheet);

                ResultIndexedCell correspondingTargetIndexedCell =
                    workbookContainer.ResultWorkbook.GetIndexedCell(newValueDifferCell.IndexedCell);

                // The check uses the worksheet of the result row, which also admits supplemental
                // worksheets of the new workbook.
                if (customChanges.StandardWorksheetsDiffed.Contains(lanvoraRow.Worksheet.Name) ||
                    workbookContainer.NewWorkbook.StandardSupplementalWorksheets.ContainsKey(lanvoraRow.Worksheet.Name))
                {
                    // Columns at or before the result MRQ are merged with the flag false unless
                    // the period is outdated, in which case the cell is only queued; later columns
                    // are merged with the flag true.
                    if (column.ToolkitColumnCompareTo(ResultMrq) <= 0)
                    {
                        if (!customChanges.OutdatedPeriods.Contains(column))
                        {
                            DelegateMergeItem(factory.CreateMergeItem(cellDiff, newValueDifferCell,
                                correspondingTargetIndexedCell, newStandardWorksheet, false, preserveCustomColumns)
                            );
                        }
                        else
                        {
                            OutdatedCellsToIterate.Add(new OutdatedCell(correspondingTargetIndexedCell));
                        }
                    }
                    else
                    {
                        DelegateMergeItem(factory.CreateMergeItem(cellDiff, newValueDifferCell,
                            correspondingTargetIndexedCell, newStandardWorksheet, true, preserveCustomColumns)
                        );
                    }

                    if (cellDiff.IsFormattingChange)
                    {
                        // Formatting is copied unless the column lies after the old MRQ and at or
                        // before the result MRQ while the two MRQs differ; with the old MRQ one
                        // period before the result MRQ, only the result MRQ column is skipped.
                        bool isNotForecastOrIsNewPeriodColumn = column.ToolkitColumnCompareTo(OldMrq) <= 0
                                                                || column.ToolkitColumnCompareTo(ResultMrq) > 0
                                                                || OldAndNewMrqAreSame;
                        if (isNotForecastOrIsNewPeriodColumn)
                        {
                            CellCommentHandler.DuplicateFormattingAndComments(correspondingTargetIndexedCell.Cell,
                                workbookContainer.CustomWorkbook.GetIndexedCell(cellDiff.ModifiedCell.IndexedCell).Cell, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolutions go straight into the shared collection, conflicts are queued for
        /// ResolveConflicts, and any other merge item type throws an ApplicationException naming
        /// that type.
        /// </summary>
        private void DelegateMergeItem(IMergeItem mergeItem)
        {
            if (mergeItem is Updater.CellResolutions.CellResolution)
            {
                resolutions.Add(mergeItem as Updater.CellResolutions.CellResolution);
            }
            else if (mergeItem is ConflictCell)
            {
                DelegateConflictCell(mergeItem as ConflictCell);
            }
            else
            {
                throw new ApplicationException(mergeItem.GetType().Name + " case not handled");
            }
        }

        /// <summary>
        /// The first conflict of a row creates its list; later ones from the same row are appended
        /// in arrival order.
        /// </summary>
        private void DelegateConflictCell(ConflictCell conflict)
        {
            if (CellsToConflict.ContainsKey(conflict.CustomCell.RowName))
            {
                CellsToConflict[conflict.CustomCell.RowName].Add(conflict);
            }
            else
            {
                CellsToConflict.Add(conflict.CustomCell.RowName,
                    new List<ConflictCell> { conflict });
            }
        }

        /// <summary>
        /// Returns null when the result worksheet has no column manager or lacks the column;
        /// otherwise it shifts the row to the header cell's column number.
        /// </summary>
        private ResultIndexedCell GetTargetCell(IRange lanvoraRow, Column column)
        {
            ColumnManager columnManager =
                workbookContainer.ResultWorkbook.GetColumnManagerByWorksheet(lanvoraRow.Worksheet.Name);
            if (columnManager != null && columnManager.ColumnHeaders.ContainsKey(column))
            {
                int targetFyCell = columnManager.GetHeaderCellByColumn(column).Column;
                return workbookContainer.ResultWorkbook.GetIndexedCell(
                    new IndexedCell(lanvoraRow.ChangeColumns(targetFyCell), workbookContainer.ResultWorkbook));
            }

            return null;
        }

        /// <summary>
        /// Only worksheets present in the result workbook and having user-added annual columns are
        /// processed, once per added period.
        /// </summary>
        private void ExtrapolateFormulasOnAddedColumns()
        {
            foreach (string worksheetName in customChanges.StandardWorksheetsDiffed)
            {
                if (workbookContainer.ResultWorkbook.HasWorksheet(worksheetName))
                {
                    CustomWorksheetDetectedChanges worksheetChanges = customChanges.WorksheetDetectedChanges[worksheetName];
                    if (worksheetChanges.AddedAnnualColumns.Any())
                    {
                        ColumnManager newColumnManager =
                            workbookContainer.NewWorkbook.GetColumnManagerByWorksheet(worksheetName);
                        ColumnManager originalColumnManager =
                            workbookContainer.OriginalWorkbook.GetColumnManagerByWorksheet(worksheetName);
                        foreach (KeyValuePair<Period, IRange> addedAnnualColumn in worksheetChanges.AddedAnnualColumns)
                        {
                            ExtrapolateFormulasToCustomAddedAnnualsForUpdatedRows(newColumnManager, originalColumnManager, addedAnnualColumn.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For one added annual period, builds a resolution or a resolved conflict for each
        /// recorded row that has a cell at that period in the result workbook.
        /// </summary>
        private void ExtrapolateFormulasToCustomAddedAnnualsForUpdatedRows(ColumnManager newColumnManager,
            ColumnManager originalColumnManager, Period customAddedAnnualPeriod)
        {
            Period originalForecastPeriod = null;
            Period newForecastPeriod = null;
            // The period is matched to the original headers by Identifier, not by Period equality.
            bool customPeriodIsNotForecastAndIsNotInOriginal = !customAddedAnnualPeriod.IsForecastPeriod &&
                                                               !originalColumnManager.PeriodHeaders.Any(
                                                                   h => h.Key.Identifier ==
                                                                        customAddedAnnualPeriod.Identifier);
            // When custom columns are preserved and the period is neither forecast nor in the
            // original, both comparable periods stay null, so no original or new cells are built
            // below.
            if (!(preserveCustomColumns && customPeriodIsNotForecastAndIsNotInOriginal))
            {
                originalForecastPeriod = PeriodCollectionsHelper.GetComparableFy(customAddedAnnualPeriod, originalColumnManager);
                newForecastPeriod = PeriodCollectionsHelper.GetComparableFy(customAddedAnnualPeriod, newColumnManager);
            }

            // The period must be a header of the result worksheet, compared with ==; otherwise no
            // row is processed.
            if (workbookContainer.ResultWorkbook.GetColumnManagerByWorksheet(newColumnManager.StandardWorksheet.Name)
                .PeriodHeaders.Keys.Any(k => k == customAddedAnnualPeriod))
            {
                foreach (KeyValuePair<string, IRange> updatedRow in UpdatedRows[newColumnManager.StandardWorksheet.Name])
                {
                    CellIndex customAddedAnnualPeriodCellIndex =
                        new CellIndex(updatedRow.Key, customAddedAnnualPeriod);
                    if (workbookContainer.ResultWorkbook.GetIndexedCell(customAddedAnnualPeriodCellIndex) != null)
                    {
                        CustomIndexedCell customIndexedCell =
                            new CustomIndexedCell(new CellIndex(updatedRow.Key, customAddedAnnualPeriod),
                                workbookContainer.CustomWorkbook);
                        // A null comparable period yields a null cell, and that null is passed on
                        // to the merge decision and the resolution.
                        NewIndexedCell newIndexedCell = null == newForecastPeriod
                            ? null
                            : new NewIndexedCell(new CellIndex(updatedRow.Key, newForecastPeriod),
                                workbookContainer.NewWorkbook);
                        OriginalIndexedCell originalIndexedCell = null == originalForecastPeriod
                            ? null
                            : new OriginalIndexedCell(new CellIndex(updatedRow.Key, originalForecastPeriod),
                                workbookContainer.OriginalWorkbook);
                        ResultIndexedCell resultIndexedCell =
                            new ResultIndexedCell(customAddedAnnualPeriodCellIndex, workbookContainer.ResultWorkbook);
                        MergeDecision mergeDecision = CustomColumnExtrap.GetMergeDecision(originalIndexedCell,
                            customIndexedCell, newIndexedCell, preserveDrivers);
                        CreateResolutionForCustomAddedAnnualsGivenMergeDecision(mergeDecision, resultIndexedCell,
                            originalIndexedCell, customIndexedCell, newIndexedCell);
                    }
                }
            }
        }

        /// <summary>
        /// Default takes the new cell as the source, Custom takes the custom cell, and any other
        /// decision builds a conflict that is resolved here at once rather than queued in
        /// CellsToConflict.
        /// </summary>
        private void CreateResolutionForCustomAddedAnnualsGivenMergeDecision(MergeDecision decision,
            ResultIndexedCell targetIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            CustomIndexedCell customIndexedCell,
            NewIndexedCell newIndexedCell)
        {
            switch (decision)
            {
                case MergeDecision.Default:
                    resolutions.Add(resolutions.ResolutionFactory.Create(targetIndexedCell, newIndexedCell,
                        originalIndexedCell, customIndexedCell, newIndexedCell, customIndexedCell));
                    break;
                case MergeDecision.Custom:
                    resolutions.Add(resolutions.ResolutionFactory.Create(targetIndexedCell, customIndexedCell,
                        originalIndexedCell, customIndexedCell, newIndexedCell));
                    break;
                default:
                    ConflictCell result;
                    // A custom formula is first translated to the target cell's position in the
                    // result workbook so the conflict carries a formula valid there.
                    if (customIndexedCell.Cell.HasFormula)
                    {
                        RelationalTranslateResult translatedCustomFormula = customIndexedCell.UpdaterWorkbook.TranslateFormula(
                            customIndexedCell.Cell, targetIndexedCell.Cell, targetIndexedCell.UpdaterWorkbook);
                        if (translatedCustomFormula.Success)
                        {
                            result = conflictCellsHelper.ConflictCellFactory.Create(customIndexedCell, newIndexedCell,
                                originalIndexedCell, targetIndexedCell, translatedCustomFormula.Result);
                        }
                        else
                        {
                            // When translation fails, the target keeps the custom cell with the
                            // UnableToUpdateFormula comment, and the method returns before any
                            // conflict is made.
                            resolutions.Add(resolutions.ResolutionFactory.Create(targetIndexedCell, customIndexedCell,
                                originalIndexedCell, customIndexedCell, newIndexedCell, null, null,
                                CellComments.UnableToUpdateFormula, true, true));
                            return;
                        }
                    }
                    else
                    {
                        result = conflictCellsHelper.ConflictCellFactory.Create(customIndexedCell, newIndexedCell,
                            originalIndexedCell, targetIndexedCell);
                    }

                    // The conflict is resolved against its own original cell, which may be null
                    // when no comparable original period was found.
                    Updater.CellResolutions.CellResolution cellResolution =
                        conflictCellsHelper.MergeConflictClient.ResolveConflict(result, result.OriginalIndexedCell);
                    resolutions.Add(cellResolution);
                    break;
            }
        }
    }
}
