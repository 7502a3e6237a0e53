/*
 * Merges a customized workbook's changes into a result workbook, then extrapolates them into the
 * result's columns and sections. InitializeModelResolutions must run first: it caches a resolution
 * for each result cell that has a row name and period. These cells come from flagged sheets,
 * supplemental sheets the custom workbook lacks, named period-day rows and the model checks
 * section. Extrapolate then runs a fixed sequence of extrapolators that share the container,
 * Resolutions, PeriodCollectionsHelper, ConflictCellsHelper, CustomChanges and RowNamesMapper.
 * Later stages consume outputs of earlier ones, and all resolutions are applied in the final step.
 */
using GardaNia;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using Updater.Constructs.UpdaterWorkbooks;
using Serilog;
using WorkbookDiffer.Constructs;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using ToolkitUtilities;
using ToolkitUtilities.Constructs;
using Updater.Utilities;
using Updater.CellResolutions;
using Updater.WorkExtrapolator;
using Updater.WorkExtrapolator.ColumnExtrapolation.OutdatedColumns;
using Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraColumns;
using Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns;
using Updater.WorkExtrapolator.ColumnExtrapolation;
using Updater.DiagnosticEvents.ExtrapolatorEvents;
using ToolkitUtilities.Logging;
using UpdaterCommon.WorkExtrapolator.ColumnExtrapolation.CustomColumns;

namespace Updater
{
    public class MainExtrapolator
    {
        /// <summary>
        /// Row height given to a cached row whose result row name has no common row name in
        /// RowNamesMapper; rows that do map copy their properties from the custom workbook instead.
        /// </summary>
        private const double DefaultRowHeight = 15;

        private readonly UpdateDebugMediator debugMediator;
        private readonly StatusEventHandler statusEventHandler;
        /// <summary>
        /// Checked only between stages with ThrowIfCancellationRequested, so a cancellation
        /// surfaces at the next checkpoint and leaves the result workbook with only the stages
        /// already run applied.
        /// </summary>
        private CancellationToken cancellationToken;
        private readonly ILogger logger;
        private readonly CellResolutionFactory resolutionFactory;

        /// <summary>
        /// One instance is created per extrapolator and passed to caching and to most stages, so
        /// every stage resolves row names through the same mapper.
        /// </summary>
        public RowNamesMapper RowNamesMapper { get; } = new RowNamesMapper();
        public UpdaterWorkbookContainer WorkbookContainer { get; }
        /// <summary>
        /// Stays null until InitializeModelResolutions runs; Extrapolate throws rather than proceed
        /// without it.
        /// </summary>
        public Resolutions Resolutions { get; private set; }

        /// <summary>
        /// These four properties read through WorkbookContainer on every access rather than holding
        /// their own references.
        /// </summary>
        public ResultUpdaterWorkbook ResultWorkbook { get => WorkbookContainer.ResultWorkbook; }
        public CustomUpdaterWorkbook CustomWorkbook { get => WorkbookContainer.CustomWorkbook; }
        public OriginalUpdaterWorkbook OriginalWorkbook { get => WorkbookContainer.OriginalWorkbook; }
        public NewUpdaterWorkbook NewWorkbook { get => WorkbookContainer.NewWorkbook; }

        public CustomWorkbookDetectedChanges CustomChanges { get; set; }
        /// <summary>
        /// Null until Extrapolate reaches the working range merge, then set to the merger's
        /// comparison cells.
        /// </summary>
        public List<ComparisonCell> ComparisonCells { get; private set; }

        /// <summary>
        /// Null until InitializePeriodCollectionHelper, which Extrapolate calls before any stage
        /// needs it.
        /// </summary>
        public PeriodCollectionsHelper PeriodCollectionsHelper { get; private set; }
        public ConflictCellsHelper ConflictCellsHelper { get; }
        public bool PreserveDrivers { get; }
        public bool PreserveVbaModules { get; }
        public bool PreserveCustomColumns { get; }

        public MainExtrapolator(CellResolutionFactory resolutionFactory, CustomWorkbookDetectedChanges customChanges,
            ConflictCellFactory conflictFactory, IConflictResolutionGui conflictResolutionGui, MergeConflictChoice autoConflictResolutionChoice,
            UpdaterWorkbookContainer workbookContainer, bool preserveDrivers, bool preserveVbaModules, ILogger logger,
            CancellationToken cancellationToken = default, StatusEventHandler statusEventHandler = null, UpdateDebugMediator debugMediator = null,
            bool preserveCustomColumns = false)
        {
            this.resolutionFactory = resolutionFactory;

            WorkbookContainer = workbookContainer;
            this.logger=logger;
            this.statusEventHandler = statusEventHandler;
            this.debugMediator = debugMediator;

            CustomChanges = customChanges;

            // Built once here and handed to every conflict-aware stage, so all of them resolve
            // merge conflicts through the same GUI and automatic choice.
            ConflictCellsHelper = new ConflictCellsHelper(new MergeConflictClient(resolutionFactory, conflictResolutionGui, autoConflictResolutionChoice), conflictFactory);

            PreserveDrivers = preserveDrivers;
            PreserveVbaModules = preserveVbaModules;
            PreserveCustomColumns = preserveCustomColumns;
            this.cancellationToken = cancellationToken;
        }

        public void InitializeModelResolutions()
        {
            // A fresh collection each call, so calling this twice discards the resolutions cached
            // by the first call.
            Resolutions = new Resolutions(resolutionFactory);

            // A worksheet was flagged of having detected changes
            foreach (string sheetName in CustomChanges.WorksheetDetectedChanges.Keys)
            {
                // Sheet names come from the custom workbook's detected changes but are looked up
                // in the result workbook.
                var worksheet = ResultWorkbook.GetStandardWorksheet(sheetName);

                // Skip over sheets that do not exist in the ResultWorkbook
                if (worksheet is not null)
                {
                    CacheCells(worksheet.GetEntireWorkingRange().GetCells());
                }
            }

            // Flag unhandled supplemental worksheets from result
            foreach (KeyValuePair<string, StandardSupplementalWorksheet> sheetPair in ResultWorkbook.StandardSupplementalWorksheets)
            {
                // Result supplemental sheets with no same-named sheet in the custom workbook get
                // every working-range cell cached as well.
                if (!CustomWorkbook.StandardSupplementalWorksheets.ContainsKey(sheetPair.Key))
                {
                    CacheCells(sheetPair.Value.GetEntireWorkingRange().GetCells());
                }
            }

            // CacheNonWorkingRange does nothing when the range is null, so a name that does not
            // resolve to a range is simply skipped.
            CacheNonWorkingRange(ResultWorkbook.Workbook.GetRangeByName("MO_Common_FPDays"), ResultWorkbook.Model);

            CacheNonWorkingRange(ResultWorkbook.Workbook.GetRangeByName("DW_Common_FPDays"), ResultWorkbook.Drivers);

            CacheModelChecksAndTables();

            foreach (KeyValuePair<string, StandardSupplementalWorksheet> sheetPair in ResultWorkbook.StandardSupplementalWorksheets)
            {
                // The null-conditional makes a sheet without this sheet-scoped name yield null,
                // which CacheNonWorkingRange then ignores.
                IRange printDayRange
                    = ResultWorkbook.NamesManager.GetName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays, sheetPair.Key)?.RefersToRange;
                CacheNonWorkingRange(printDayRange, sheetPair.Value);
            }

        }

        public void Extrapolate()
        {
            if (Resolutions == null) { throw new ToolkitUtilities.Exceptions.BaseToolkitException("Resolutions must be initialized using InitializeModelResolutions before extrapolating."); }

            // Snapshots are taken between stages so a debugger can inspect the result workbook and
            // resolutions as each stage finishes.
            SendDebuggerSnapshotAndBlockIfAsked();

            InitializePeriodCollectionHelper();

            // Do custom columns first so that their resolutions are set in working range merge
            statusEventHandler?.Send("Adding Forecast Annuals");

            // Only constructed here; its rows are extrapolated in the forecast stage after the
            // merge. The event logged with false records the state before that, and the one logged
            // with true records it afterwards.
            var customForecastedAddedExtrapolator = new CustomForecastedAnnualAdder(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);

            logger.Information(new CustomAnnualsExtrapolatorEvent(customForecastedAddedExtrapolator, false));

            cancellationToken.ThrowIfCancellationRequested();

            SendDebuggerSnapshotAndBlockIfAsked();

            statusEventHandler?.Send("Adding Custom Rows");
            // Its OutdatedCells are consumed later by the outdated column handler, after the
            // merge's own outdated cells.
            var customRowExtrapolator = new CustomRowExtrapolator(WorkbookContainer, CustomChanges, Resolutions);
            customRowExtrapolator.Extrapolate();

            logger.Information("Custom Rows Extrapolation Complete");

            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            statusEventHandler?.Send("Adding Custom Sheets");
            // Sheets are added now, but their cached formulas are only set at the very end.
            var customWorksheetExtrapolator = new CustomWorksheetExtrapolator(CustomWorkbook, ResultWorkbook, logger);
            customWorksheetExtrapolator.AddWorksheets(CustomChanges.CustomWorksheets);
            logger.Information(new CustomWorksheetsExtrapolatedEvent(customWorksheetExtrapolator, false));

            statusEventHandler?.Send("Updating Historical Section");

            SendDebuggerSnapshotAndBlockIfAsked();

            CustomHistoricalColumnExtrapolator customHistVals = null;
            // Custom period columns are added before the merge so the merge sees them; non-period
            // custom columns are added near the end from the same instance.
            if (PreserveCustomColumns)
            {
                customHistVals = new CustomHistoricalColumnExtrapolator(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
                customHistVals.AddCustomPeriodColumns(RowNamesMapper);
            }
            // The merger's OutdatedCellsToIterate and UpdatedRowNames feed the outdated, subyear
            // and forecast subyear stages that follow, so it must run before them.
            var mergeRunner = new WorkingRangeDataMerger(WorkbookContainer, Resolutions, PeriodCollectionsHelper, ConflictCellsHelper, CustomChanges,
                PreserveDrivers, PreserveCustomColumns);
            mergeRunner.Run();
            ComparisonCells = mergeRunner.ComparisonCells;

            logger.Information("Working Range Data Merge Completed");

            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            var outdatedHandler = new OutdatedColumnHandler(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
            // Two passes: first the cells the merge marked outdated, then those from the custom
            // row stage.
            outdatedHandler.UpdateOutdatedCells(mergeRunner.OutdatedCellsToIterate, RowNamesMapper);
            outdatedHandler.UpdateOutdatedCells(customRowExtrapolator.OutdatedCells, RowNamesMapper);

            logger.Information("Outdated Columns Extrapolated Successfully");

            SendDebuggerSnapshotAndBlockIfAsked();

            // Do forecast annuals
            statusEventHandler?.Send("Updating Forecast Section");
            customForecastedAddedExtrapolator.ExtrapolateAllRows(RowNamesMapper);
            logger.Information(new CustomAnnualsExtrapolatorEvent(customForecastedAddedExtrapolator, true));

            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            var newAnnualExtrap = new NewAnnualExtrap(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
            // CustomChanges is passed both to the constructor and to Extrapolate.
            newAnnualExtrap.Extrapolate(RowNamesMapper, CustomChanges);
            logger.Information(new NewAnnualsExtrapolatedEvent(newAnnualExtrap));

            SendDebuggerSnapshotAndBlockIfAsked();

            var lanvoraSubyearExtrap = new LanvoraSubyearExtrapolator(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
            // Custom rows are extended to new subyears first, then existing rows limited to the
            // names the merge updated.
            lanvoraSubyearExtrap.ExtrapolateCustomRowsToNewSubyears();
            lanvoraSubyearExtrap.ExtrapolateExistingRowsToNewSubyears(mergeRunner.UpdatedRowNames);
            logger.Information(new LanvoraSubyearExtrapolatedEvent(lanvoraSubyearExtrap));

            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            var allSubyears = new LanvoraAndCustomSubyearExtrap(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
            // Covers both kinds of rows, again limited to the names the merge reported as updated.
            allSubyears.ExtrapolateAllRows(mergeRunner.UpdatedRowNames);
            logger.Information(new LanvoraAndCustomSubyearExtrapolatedEvent(allSubyears));

            SendDebuggerSnapshotAndBlockIfAsked();

            var customForecastedSubyearExtrap = new CustomForecastedSubyearExtrap(WorkbookContainer, ConflictCellsHelper, Resolutions, PeriodCollectionsHelper, CustomChanges, PreserveDrivers);
            SendDebuggerSnapshotAndBlockIfAsked();

            // Also limited to the merge's updated row names, with RowNamesMapper passed for name
            // translation.
            customForecastedSubyearExtrap.ExtrapolateAllRows(mergeRunner.UpdatedRowNames, RowNamesMapper);
            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            logger.Information(new CustomSubyearExtrapolatedEvent(customForecastedSubyearExtrap));

            // customHistVals is non-null exactly when PreserveCustomColumns is true, so both
            // checks pass or fail together.
            if (PreserveCustomColumns)
                customHistVals?.AddNonPeriodCustomColumns(RowNamesMapper);

            statusEventHandler?.Send("Adding Scratchwork Section");
            // Unlike most stages it takes no conflict helper or period helper.
            var scratchworkExtrap = new ScratchworkColumnAdder(WorkbookContainer, Resolutions, CustomChanges);
            scratchworkExtrap.ExtrapolateAllRows(RowNamesMapper);
            logger.Information(new ScratchworkExtrapolatedEvent(scratchworkExtrap));

            SendDebuggerSnapshotAndBlockIfAsked();

            cancellationToken.ThrowIfCancellationRequested();

            // Macros are copied first, then form controls for the custom worksheets.
            if (PreserveVbaModules)
            {
                statusEventHandler?.Send("Adding Vba Modules");
                var vbaModuleExtrapolator = new VbaModuleExtrapolator(WorkbookContainer);
                vbaModuleExtrapolator.ExtrapolateMacros();

                vbaModuleExtrapolator.ExtrapolateFormControls(CustomChanges.CustomWorksheets);
                logger.Information(new VbaModulesExtrapolatedEvent(vbaModuleExtrapolator));
            }

            // This has to be called after everything because the cached formula can implicitly reference other cells
            // That is on a different sheet than the sheet that depends on the cell
            statusEventHandler?.Send("Updating Custom Added Sheets");
            customWorksheetExtrapolator.SetAllCachedFormulas();
            logger.Information(new CustomWorksheetsExtrapolatedEvent(customWorksheetExtrapolator, true));

            cancellationToken.ThrowIfCancellationRequested();

            // These flowforward driver rows were extrapolated earlier but their resolutions weren't set 
            // Setting their resolutions at this poisnt is fine because the values did not change
            // Their ContentResolution's were not changed because that can lead to noticeable speed impact.
            // Running SetModelResolutions() and then the ContentResolution for the flowforward rows would take about 4 seconds longer.
            if (PreserveDrivers)
            {
                var flowForwardDriverCellsExtrapolator = new FlowForwardDriverCellsExtrapolator(WorkbookContainer, CustomChanges, Resolutions);
                flowForwardDriverCellsExtrapolator.ExtrapolateFlowForwardDriverCellRows();

                logger.Information("Flow Forward Drivers Extrapolated Successfully");
            }

            statusEventHandler?.Send("Setting Model Resolutions");

            SendDebuggerSnapshotAndBlockIfAsked();

            // Runs last so every resolution added by caching and by the stages above is applied in
            // one pass.
            SetModelResolutions();

            // Now ResultWorkbook.NamesManager contains all new names and their addresses are different from that of customWorkbook
            // Its names were updated in a split second timestamp after merging were done, but before content resolutions were set.

            SendDebuggerSnapshotAndBlockIfAsked();

        }

        public void InitializePeriodCollectionHelper()
        {
            // Rebuilt from the current WorkbookContainer on each call, so it reflects the
            // workbooks as they are at that moment.
            PeriodCollectionsHelper = new PeriodCollectionsHelper(WorkbookContainer);
        }

        /// <summary>
        /// Adds one resolution per cell that has both a row name and a period, keyed by the result
        /// row name that GetResultRowNameToIndex gives. Row formatting is applied once per run of
        /// consecutive cells with the same row name. For example, cells B5, C5 and D5 named Rev
        /// followed by B6 named Cost format two rows. Cells lacking a name or period are skipped
        /// and do not reset the run.
        /// </summary>
        private void CacheCells(IEnumerable<IRange> cells)

        {
            string prevRowName = null;
            foreach (var cell in cells)
            {
                string rowName = ResultWorkbook.GetRowName(cell);
                Period period = ResultWorkbook.GetPeriodByCellsColumnNumber(cell);
                if (!string.IsNullOrEmpty(rowName) && period != null)
                {
                    // The indexing name can differ from rowName because it is derived with the
                    // original workbook and RowNamesMapper.
                    string resultRowNameToIndex = ResultWorkbook.GetResultRowNameToIndex(cell, OriginalWorkbook, RowNamesMapper);
                    var resultIndexedCell = new ResultIndexedCell(cell, resultRowNameToIndex, period, ResultWorkbook);
                    // The same indexed cell is passed as both arguments to the factory.
                    Resolutions.Add(Resolutions.ResolutionFactory.Create(resultIndexedCell, resultIndexedCell));

                    if (prevRowName != rowName)
                    {
                        prevRowName = rowName;
                        string commonRowName = RowNamesMapper.GetCommonRowNameByResultName(prevRowName);
                        // A row with no common name gets the default height; otherwise its row
                        // properties are copied from the custom workbook's matching row into the
                        // result.
                        if (commonRowName is null) cell.RowHeight = DefaultRowHeight;
                        else RangeFormatter.DuplicateRowProperties(commonRowName, CustomWorkbook, ResultWorkbook);
                    }
                }
            }
        }

        private void SetModelResolutions()
        {
            Resolutions.SetAllResolutions(WorkbookContainer, RowNamesMapper, CustomChanges);
            logger.Information("Model Resolutions Set Successfully");
        }

        /// <summary>
        /// Caches one resolution per column of a single row, from the sheet's first working column
        /// through its last column inclusive. For example, columns 5 to 8 produce up to four
        /// resolutions. Columns without a period are skipped, and so is every column when the row
        /// has no company-specific identifier.
        /// </summary>
        private void CacheNonWorkingRange(IRange row, StandardWorksheet sheet)
        {
            if (row is not null)
            {
                int startColumnNumber = sheet.FirstWorkingColumnNumber;
                int endColumnNumber = sheet.GetLastColumnNumber();
                for (int i = startColumnNumber; i <= endColumnNumber; i++)
                {
                    var currCell = row.ChangeColumns(i);
                    // The period comes from the worksheet that owns the range, not from the sheet
                    // argument, which only supplies the column bounds and row names.
                    Period period = ResultWorkbook.GetStandardWorksheetByRange(row)?.ColumnManager.GetPeriodByColumnNumber(currCell.Column);
                    string rowName = sheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
                    if (period != null && rowName != null)
                    {
                        var resultIndexedCell = new ResultIndexedCell(currCell, rowName, period, ResultWorkbook);
                        Resolutions.Add(Resolutions.ResolutionFactory.Create(resultIndexedCell, resultIndexedCell));
                    }
                }
            }
        }

        private void CacheModelChecksAndTables()
        {
            // Unlike the period-day names, this range is used without a null check, so the name
            // must exist in the result workbook.
            int modelChecksRowNumber = WorkbookContainer.ResultWorkbook.Workbook.GetRangeByName("MO_Section_ModelChecks").Row;
            // Keeps the working range's columns but narrows its rows to the span from the model
            // checks row down to the expected last row.
            IRange modelChecksRow = ResultWorkbook.Model.GetEntireWorkingRange().ChangeRows(modelChecksRowNumber, ResultWorkbook.Model.GetExpectedLastRow().Row);

            CacheCells(modelChecksRow.GetCells());
        }

        private void SendDebuggerSnapshotAndBlockIfAsked()
        {
            // No-op when no debug mediator was supplied; otherwise the mediator may block until it
            // is released.
            debugMediator?.ProvideSnapshotAndBlockIfAsked(ResultWorkbook, Resolutions);
        }
    }
}
