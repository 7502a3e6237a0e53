/*
 * Updates a customised model workbook to a newer model workbook. All three workbooks are held in a
 * shared UpdaterWorkbookContainer. The constructor records drop-in sheets and builds the
 * cell-resolution and conflict factories. Run then diffs the custom workbook against the original
 * and checks properties. If the new workbook has a later fiscal year, it may insert periods into
 * the custom workbook and re-diff. It then initializes and runs MainExtrapolator and finishes the
 * result workbook with groupings, an optional variance report, row repositioning, a heat map and
 * copied themes. DiffNewOriginalWorkbook is a separate path that compares original and new
 * workbooks row by row and returns YAML.
 */
using Aspose.Cells;
using ModelModification.Extraction;
using ModelModification.ModelDefinitions;
using ModelModification.Serialization;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UpdaterCommon.Constructs;
using XlInterface;
using Serilog;
using ToolkitUtilities;
using ToolkitUtilities.Logging;
using ToolkitUtilities.Segment;
using ExceptionExtentions = System.Diagnostics.ExceptionExtensions;
using Updater.AnalyticEvents;
using Updater.CellResolutions;
using Updater.Checker;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.DiagnosticEvents.WorkbookLoadingEvents;
using Updater.HeatMapGenerator;
using Updater.Utilities;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using PeriodInserterTool;
using MdsRequests.Auth.App;

namespace Updater
{
    /// <summary>
    /// Holds the inputs, options and intermediate state of one update run; CustomWorkbook,
    /// CustomChanges and MainExtrapolator are filled or replaced as Run progresses, so members must
    /// be read after the step that sets them.
    /// </summary>
    public class UpdaterMain
    {
        private readonly ILogger logger;
        private readonly StatusEventHandler statusEventHandler;
        /// <summary>
        /// Attached through WithSessionIds to both Segment events tracked in this class, so the
        /// drop-in and merge-conflict events can be tied to one file operation.
        /// </summary>
        private readonly Guid fileOperationSessionId;
        /// <summary>
        /// Not used directly here; it is only handed on to MainExtrapolator.
        /// </summary>
        private readonly UpdateDebugMediator debugMediator;
        private readonly UpdaterWorkbookContainer workbookContainer;
        /// <summary>
        /// Not readonly and assigned last in the constructor; the default token is never cancelled,
        /// so Run then proceeds without interruption.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// Null until Initialize creates it; RunUpdaterAfterCheck, TrackMergeConflicts and
        /// SingleFunctionRemover all depend on it being set.
        /// </summary>
        public MainExtrapolator MainExtrapolator { get; set; }

        public string ApplicationVersion { get; }
        public UserProfile UserProfile { get; }
        public UpdaterOptions Options { get; }
        /// <summary>
        /// Starts as the container's custom workbook but is replaced by ExtendModel after period
        /// insertion, which also writes the new instance back into the container so both stay in
        /// step.
        /// </summary>
        public CustomUpdaterWorkbook CustomWorkbook { get; set; }
        /// <summary>
        /// Set by Initialize and possibly reset by ExtendModel after inserting periods, so it
        /// always describes the custom workbook currently in the container.
        /// </summary>
        public CustomWorkbookDetectedChanges CustomChanges { get; set; }
        /// <summary>
        /// These three read through the container on every access, so they always reflect whatever
        /// workbooks the container holds at that moment.
        /// </summary>
        public NewUpdaterWorkbook NewWorkbook => workbookContainer.NewWorkbook;
        public OriginalUpdaterWorkbook OriginalWorkbook => workbookContainer.OriginalWorkbook;
        public ResultUpdaterWorkbook ResultWorkbook => workbookContainer.ResultWorkbook;
        /// <summary>
        /// The new workbook's MRQ period; both factories are built from it in the constructor.
        /// </summary>
        public Period NewMrq => NewWorkbook.MrqPeriod;
        /// <summary>
        /// Only read when the completion event is raised.
        /// </summary>
        public bool CustomWorkbookIsGrouped => CustomWorkbook.IsAnnualGrouped;
        public CellResolutionFactory ResolutionFactory { get; }
        public ConflictCellFactory ConflictFactory { get; }

        public UpdaterMain(UpdaterWorkbookContainer workbookContainer, UserProfile userProfile, string applicationVersion, UpdaterOptions options,
            ILogger logger, Guid fileOperationSessionId, StatusEventHandler statusEventHandler = null, UpdateDebugMediator debugMediator = null, CancellationToken cancellationToken = new CancellationToken())
        {
            this.workbookContainer = workbookContainer;
            CustomWorkbook = workbookContainer.CustomWorkbook;
            UserProfile = userProfile;
            ApplicationVersion = applicationVersion;
            Options = options;
            this.logger = logger;
            this.statusEventHandler = statusEventHandler;
            this.fileOperationSessionId = fileOperationSessionId;
            this.debugMediator = debugMediator;
            // Runs inside the constructor, so drop-in sheets are tracked even if Run is never
            // called. It needs UserProfile, logger and fileOperationSessionId, which is why those
            // are assigned above this call.
            IdentifyDropInSheetsEncountered(workbookContainer.CustomWorkbook);
            // Requires Options and workbookContainer to be assigned first, because NewMrq reads
            // the container's new workbook.
            ResolutionFactory = new CellResolutionFactory(NewMrq, workbookContainer, Options.PreserveDrivers);
            ConflictFactory = new ConflictCellFactory(NewMrq, workbookContainer);
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// The main part of Updater which begins the update of one
        /// Lanvora workbook to the newest Lanvora workbook.
        /// </summary>
        public UpdaterResult Run()
        {
            // Cancellation is checked only at these two points here; finer-grained checks depend
            // on the token handed to MainExtrapolator during Initialize.
            cancellationToken.ThrowIfCancellationRequested();
            Initialize();
            cancellationToken.ThrowIfCancellationRequested();
            return RunUpdaterAfterCheck();
        }

        /// <summary>
        /// Compares the custom workbook to the original workbook in order to determine all of their differences.
        /// </summary>
        public CustomWorkbookDetectedChanges DiffCustomWorkbook()
        {
            // Runs once from Initialize and again from ExtendModel whenever the new workbook has a
            // later fiscal year, so the status message and timing log can appear twice.
            statusEventHandler?.Send("Comparing Workbooks");
            var diffTimer = Stopwatch.StartNew();

            // Run the WorkbookDiffer on the custom and original workbook
            var differ = new CustomWorkbookDiffer.CustomWorkbookDiffer(workbookContainer, BuildWorkbookDiffingOptions(Options));
            var detectedChanges = differ.Diff();
            logger.Debug("DiffCustomWorkbook took {DiffTimeMs}ms", diffTimer.ElapsedMilliseconds);

            // log workbook diffing results
            logger.Information(new DetectedChangesLoadedEvent(detectedChanges));
            // The as cast yields null instead of throwing if Diff returns some other
            // DetectedChanges type.
            return detectedChanges as CustomWorkbookDetectedChanges;
        }

        /// <summary>
        /// Walks every standard worksheet of the original workbook and collects row-level
        /// differences against the same-named sheet in the new workbook. It then serializes the map
        /// to YAML; keys have the form "&lt;sheet&gt;_&lt;row name&gt;".
        /// </summary>
        public string DiffNewOriginalWorkbook()
        {
            var extractor = new ModelModificationExtractor();
            var worksheetDifferences = new Dictionary<string, WorksheetRowModifications>();

            foreach (var worksheet in OriginalWorkbook.StandardWorksheets)
            {
                // Each original sheet other than "Summary Page" must also exist in the new
                // workbook, because ExtractWorksheetDifferences looks its counterpart up by the
                // same key.
                ExtractWorksheetDifferences(extractor, worksheetDifferences, worksheet);
            }

            // serialize dictionary to yaml
            string yamlFromDict = YmlSerializer.SerializeToYaml(worksheetDifferences);
            return yamlFromDict;
        }

        /// <summary>
        /// Classifies row names as common, added or removed and records a WorksheetRowModifications
        /// entry for each changed, added or removed row. A null side marks which workbook lacks the
        /// row.
        /// </summary>
        private void ExtractWorksheetDifferences(ModelModificationExtractor extractor, Dictionary<string, WorksheetRowModifications> worksheetDifferences, KeyValuePair<string, StandardWorksheet> worksheet)
        {
            // do not log differences for Summary Page
            if (worksheet.Key == "Summary Page")
            {
                return;
            }

            // get originalWheat first working row to second to last row
            var firstRow = worksheet.Value.FirstWorkingRangeRowNumber;
            var lastRow = (int)worksheet.Value.GetLastWorkingRow().Row;
            var rows = Enumerable.Range(firstRow, lastRow - firstRow).ToList();
            List<ModelModificationRow> originalWheat = extractor.ExtractWithoutSerialize(worksheet.Value, rows);

            // get newChaff firstWorkingRow to second to last row
            var newWorksheet = NewWorkbook.GetStandardWorksheet(worksheet.Key);
            // The new sheet's range is computed on its own, so the two sheets may cover different
            // row counts and positions.
            firstRow = newWorksheet.FirstWorkingRangeRowNumber;
            lastRow = (int)newWorksheet.GetLastWorkingRow().Row;
            rows = Enumerable.Range(firstRow, lastRow - firstRow).ToList();
            List<ModelModificationRow> newChaff = extractor.ExtractWithoutSerialize(newWorksheet, rows);

            // get list with only rows identifier using linq
            var originalWheatNames = originalWheat.Select(x => x.Identifier.RowName).ToList();
            var newChaffNames = newChaff.Select(x => x.Identifier.RowName).ToList();
            // Except and Intersect return distinct names, so the three lists are disjoint.
            // Example: original {Revenue, Cost} and new {Revenue, Margin} give removed {Cost},
            // added {Margin} and common {Revenue}.
            List<string> rowsNotInNewLanvoraWorkbook = originalWheatNames.AsQueryable().Except(newChaffNames).ToList();
            List<string> addedRowsInLanvoraWorkbook = newChaffNames.AsQueryable().Except(originalWheatNames).ToList();
            List<string> haveCommonRows = newChaffNames.AsQueryable().Intersect(originalWheatNames).ToList();

            // Common rows are recorded only when at least one of the four comparisons differs;
            // identical rows produce no entry.
            foreach (var rowtoCompare in haveCommonRows)
            {
                var newRowName = worksheet.Key + "_" + rowtoCompare;
                // check if IsSkipped are different
                var wheatRow = originalWheat.Where(row => row.Identifier.RowName.Equals(rowtoCompare)).FirstOrDefault();
                var chaffRow = newChaff.Where(row => row.Identifier.RowName.Equals(rowtoCompare)).FirstOrDefault();
                if (!WorksheetRowModifications.IsSkippedSame(wheatRow, chaffRow)
                || !WorksheetRowModifications.IsIdentifierSame(wheatRow, chaffRow)
                || !WorksheetRowModifications.IsRowPlacementPositionSame(wheatRow, chaffRow)
                || !WorksheetRowModifications.IsRowPropertiesDefinitionSame(wheatRow, chaffRow))
                {
                    var wheatVsChaff = new WorksheetRowModifications(worksheet.Key, rowtoCompare, wheatRow, chaffRow);

                    // replace key with worksheetkey+rowname
                    worksheetDifferences.Add(newRowName, wheatVsChaff);
                }
            }

            foreach (var rowtoCompare in addedRowsInLanvoraWorkbook)
            {
                var newRowName = worksheet.Key + "_" + rowtoCompare;

                var chaffRow = newChaff.Where(row => row.Identifier.RowName.Equals(rowtoCompare)).FirstOrDefault();
                // A null original side marks a row that exists only in the new workbook.
                var wheatVsChaff = new WorksheetRowModifications(worksheet.Key, rowtoCompare, null, chaffRow);

                // replace key with worksheetkey+rowname
                worksheetDifferences.Add(newRowName, wheatVsChaff);
            }

            foreach (var rowtoCompare in rowsNotInNewLanvoraWorkbook)
            {
                var newRowName = worksheet.Key + "_" + rowtoCompare;

                var wheatRow = originalWheat.Where(row => row.Identifier.RowName.Equals(rowtoCompare)).FirstOrDefault();
                // A null new side marks a row that exists only in the original workbook.
                var wheatVsChaff = new WorksheetRowModifications(worksheet.Key, rowtoCompare, wheatRow, null);

                // replace key with worksheetkey+rowname
                worksheetDifferences.Add(newRowName, wheatVsChaff);
            }

        }

        /// <summary>
        /// Initializes column resolutions for every column and assigns each column to a CellResolution object.
        /// </summary>
        private void Initialize()
        {
            // The order matters. ExtendModel reads
            // CustomChanges.WorksheetDetectedChanges["Model"], so the diff must come first.
            // ExtendModel may replace CustomWorkbook and CustomChanges, so MainExtrapolator is
            // built afterwards to see the final versions.
            CustomChanges = DiffCustomWorkbook();
            new UpdaterPropertiesCheck().Run(workbookContainer, CustomChanges.StandardWorksheetsDiffed, UserProfile.IsStaff, logger, 
                !Options.PreserveCustomColumns);
            logger.Information("Workbook Properties Loaded Successfully");
            ExtendModel();

            MainExtrapolator = new MainExtrapolator(ResolutionFactory, CustomChanges, ConflictFactory, Options.ConflictResolutionGui, Options.AutoConflictResolutionChoice, 
                workbookContainer, Options.PreserveDrivers, Options.PreserveVbaModules, logger, cancellationToken, statusEventHandler, debugMediator, Options.PreserveCustomColumns);
            // Model resolutions must exist before RunUpdaterAfterCheck calls Extrapolate.
            MainExtrapolator.InitializeModelResolutions();
        }

        /// <summary>
        /// Where the real updater logic begins.  This function calls Extrapolator.Extrapolate which creates
        /// the result workbook and extrapolates all values for the custom workbook.
        /// </summary>
        private UpdaterResult RunUpdaterAfterCheck()
        {
            // store collapsed groupings for later restoration
            var collapsedGroupings = new List<string>();
            var columnGroupings = new Dictionary<string, List<int>>();

            foreach (var worksheet in CustomWorkbook.StandardWorksheets.Values)
            {
                collapsedGroupings.AddRange(RangeFormatter.GetCollapsedGroupings(worksheet, ResultWorkbook));
            }

            // Row groupings are read before expansion and extrapolation. They are only applied
            // back when both PreserveRowPositioning and PreserveRowGroupings are set.
            var workbookContainerCustomWorkbookExtractRowGroupings = workbookContainer.CustomWorkbook.ExtractRowGroupings(CustomChanges, logger);
            
            // expand annual grouping in custom workbook before extrapolating because we current don't
            // write groupings correctly
            ExpandCustomAndOriginalGroupings();

            // extrapolate our result
            MainExtrapolator.Extrapolate();
            logger.Information("Extrapolation completed");
            // Called only after Extrapolate, because the merge-conflict counters it reports are
            // read from MainExtrapolator's conflict helper.
            TrackMergeConflicts();
            
            // get the worksheet grouping level
            statusEventHandler?.Send("Formatting Result Workbook", 100);
            foreach (var worksheet in CustomWorkbook.StandardWorksheets.Values)
            {
                // Column groupings are read from the result workbook after extrapolation, keyed by
                // the custom worksheet's name.
                columnGroupings[worksheet.Name] = RangeFormatter.GetResultColumnGroupings(worksheet, ResultWorkbook);
            }

            // complete result workbook finishing touches
            ResultWorkbook.FinishingTouch(collapsedGroupings, columnGroupings, CustomChanges.StandardWorksheetsDiffed, 
                CustomWorkbook, NewWorkbook);
            logger.Information("Finishing touches completed");

            // remove all macros that are run when opening the workbook
            new SingleFunctionRemover(MainExtrapolator).Remove();

            VarianceReport varianceReport = null;
            bool hasCreatedVarianceReport = false;
            // A report is attempted only when the diff found outdated periods and either variance
            // option is on. Any exception is logged and swallowed so the update still returns a
            // result. The flag is set before construction, so it stays true with a null report if
            // construction throws.
            try
            {
                if (CustomChanges.OutdatedPeriods.Count > 0)
                {
                    if (Options.CreateVarianceReport || Options.CreateVarianceTab)
                    {
                        hasCreatedVarianceReport = true;
                        statusEventHandler?.Send("Generating Variance Report");
                        varianceReport = new VarianceReport(ResultWorkbook, Options.CreateVarianceTab, CustomChanges.OutdatedPeriods, MainExtrapolator.ComparisonCells, logger);
                        logger.Information("Variance report created");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(ExceptionExtentions.Demystify<Exception>(e), $"Variance report generation failed because of the following reason(s): {e.Message}");
            }

            // Stays 0 when row positioning is off; the value is passed to the completion event.
            int rowsRepositionedCount = 0;
            if (Options.PreserveRowPositioning)
            {
                rowsRepositionedCount = RowPositioningPreserver.PreserveRowPositioning(workbookContainer, logger);
                // Nested under PreserveRowPositioning, so PreserveRowGroupings alone has no effect
                // here.
                if (Options.PreserveRowGroupings)
                {
                    workbookContainer.ResultWorkbook.UpdateCustomRowGroupings(workbookContainerCustomWorkbookExtractRowGroupings, logger);
                }
            }
            // log successful run analytics event
            CreateSuccessfulUpdaterRunEvent(CustomChanges, rowsRepositionedCount);

            // generate heatmap
            if (UserProfile?.IsStaff == true && Options.GenerateHeatMap)
            {
                new HeatMapGenerator.HeatMapGenerator(MainExtrapolator, ResultWorkbook).Generate(MainExtrapolator.Resolutions);
            }

            // copy theme between custom workbook and results workbook
            CopyThemeFromCustomWorkbookToResultWorkbook();
            logger.Information("Themes copy from custom workbook to result workbook completed");
            if (varianceReport != null)
            {
                CopyThemeFromWorkbookToVarianceReport(varianceReport);
            }

            // Sheet names are switched back to the custom names only at the end, after every step
            // above that looks sheets up by name.
            WorksheetNameMapper.ChangeToCustomWorksheetNames(ResultWorkbook.Workbook);
            logger.Information("Worksheet names changed back to custom!");
            WorksheetNameMapper.RePopulateWorksheetNamesDictionary();

            // The success flag is always true on this path; failures surface as exceptions thrown
            // from the steps above.
            return new UpdaterResult(true, ResultWorkbook, varianceReport, hasCreatedVarianceReport);
        }
        
        private WorkbookDiffingOptions BuildWorkbookDiffingOptions(UpdaterOptions options)
        {
            // Combines which period columns to compare with which worksheets to compare into one
            // options object for the differ.
            var periodsToDiff =  GetPeriodToDiff(options);
            var worksheetsDiffingOptions = GetWorksheetDiffingOptions();
        
            return new WorkbookDiffingOptions(true, periodsToDiff, worksheetsDiffingOptions);
        }
        
        private List<PeriodCellToDiff> GetPeriodToDiff(UpdaterOptions options)
        {
            // Date periods are always compared as inputs. Driver periods are compared as inputs
            // when PreserveDrivers is set and as movements otherwise.
            var periodsToDiff = new List<PeriodCellToDiff>()
            {
                new PeriodCellToDiff(PeriodTypesToDiff.Dates, CellType.Inputs)
            };
        
            if (options.PreserveDrivers)
            {
                periodsToDiff.Add(new PeriodCellToDiff(PeriodTypesToDiff.Drivers, CellType.Inputs));
            }
            else
            {
                periodsToDiff.Add(new PeriodCellToDiff(PeriodTypesToDiff.Drivers, CellType.Movements));
            }
            
            return periodsToDiff;
        }
        
        private List<WorksheetDiffingOptions> GetWorksheetDiffingOptions()
        {
            // The Model sheet is always diffed, bounded by its column-header and model-checks
            // section names.
            var worksheetDiffingOptions = new List<WorksheetDiffingOptions>
            {
                new WorksheetDiffingOptions(
                    "Model",
                    "MO_Common_ColumnHeader",
                    "MO_Section_ModelChecks",
                    firstNamedRowsColumnNumber: 1,
                    lastColumnSearchedNumber: -1)
            };
        
            // Drivers is added only when all three workbooks have the sheet, so a missing sheet in
            // any one of them skips it.
            var hasDriversSheets = OriginalWorkbook.HasWorksheet("Drivers") &&
                                   CustomWorkbook.HasWorksheet("Drivers") &&
                                   ResultWorkbook.HasWorksheet("Drivers");
        
            if (hasDriversSheets)
            {
                worksheetDiffingOptions.Add(
                    new WorksheetDiffingOptions(
                        "Drivers",
                        "DW_Common_ColumnHeader",
                        "DW_Section_LastRow",
                        firstNamedRowsColumnNumber: 1));
            }
        
            // A supplemental sheet is diffed only when it exists in both the custom and new
            // workbooks, using its own header and last-row names.
            foreach (var supplemental in CustomWorkbook.StandardSupplementalWorksheets)
            {
                if (NewWorkbook.StandardSupplementalWorksheets.ContainsKey(supplemental.Key))
                {
                    worksheetDiffingOptions.Add(new WorksheetDiffingOptions(
                        supplemental.Key,
                        supplemental.Value.ColumnHeaderName,
                        supplemental.Value.LastRowName,
                        firstNamedRowsColumnNumber: 1));
                }
            }
        
            return worksheetDiffingOptions;
        }

        /// <summary>
        /// We need to expand all row and column groupings so that we can unpack them later.
        /// </summary>
        private void ExpandCustomAndOriginalGroupings()
        {
            // The original sheet is looked up by each custom sheet's key, so every custom standard
            // sheet needs an original counterpart.
            foreach (var worksheet in CustomWorkbook.StandardWorksheets)
            {
                worksheet.Value.Worksheet.ExpandAllGroupings();
                OriginalWorkbook.GetStandardWorksheet(worksheet.Key).Worksheet.ExpandAllGroupings();
            }
        }
        
        /// <summary>
        /// Compares the last annual period of the three Model sheets. Last() throws if a Model
        /// sheet has no annual periods. Example: original last FY 2025 and new last FY 2026 means
        /// the new workbook is ahead, so periods may be inserted into the custom workbook. Even if
        /// no insertion happens, the diff is always recomputed.
        /// </summary>
        private void ExtendModel()
        {
            var customPeriods = ((StandardWorksheet)CustomWorkbook.Model).ColumnManager.PeriodHeaders.Keys.Where(p => p.IsAnnual);
            var originalPeriods = ((StandardWorksheet)OriginalWorkbook.Model).ColumnManager.PeriodHeaders.Keys.Where(p => p.IsAnnual);
            var newPeriods = ((StandardWorksheet)NewWorkbook.Model).ColumnManager.PeriodHeaders.Keys.Where(p => p.IsAnnual);
            var customLastFyPeriod = customPeriods.Last();
            var originalLastFyPeriod = originalPeriods.Last();
            var newLastFyPeriod = newPeriods.Last();
            
            if (newLastFyPeriod.CompareTo(originalLastFyPeriod) > 0)
            {

                // One inserter is bound to the custom workbook as it stands before either
                // insertion, and both branches below use it.
                var periodInserter = new PeriodInserterMain(CustomWorkbook.Workbook, logger, this.UserProfile);
                var modelDiff = CustomChanges.WorksheetDetectedChanges["Model"];
                if (modelDiff.AddedAnnualColumns.Keys.Count > 0  && customLastFyPeriod.CompareTo(newLastFyPeriod) > 0)
                {
                    // Example: the original's first forecast year is 2024 and the new one's is
                    // 2025, so yearsToBeInserted is 1.
                    var yearToBeInsertedAfter = originalPeriods.First(p => p.IsForecastPeriod).Year;
                    var yearsToBeInserted = newPeriods.First(p => p.IsForecastPeriod).Year - yearToBeInsertedAfter;
                    // If the custom workbook's last fiscal year has no contained sub-periods, that
                    // year plus the shift is passed as the FY-assumptions year and the forecast
                    // year stays null; otherwise the reverse. For example, a custom last FY of
                    // 2030 with no sub-periods gives 2031.
                    int? yearFyAssumptionsToBeInserted = !customLastFyPeriod.ContainedPeriods.Any() ? customLastFyPeriod.Year + yearsToBeInserted : (int?) null;
                    int? yearToBeInsertedAfterForecast = yearFyAssumptionsToBeInserted == null
                        ? customLastFyPeriod.Year + yearsToBeInserted
                        : (int?)null;

                    CustomWorkbook =
                            new CustomUpdaterWorkbook(periodInserter.InsertPeriods(yearToBeInsertedAfterForecast, yearFyAssumptionsToBeInserted, autoAdjustYearTillToAnnual: false));
                    // The container is updated too, so its NewWorkbook, OriginalWorkbook and
                    // ResultWorkbook accessors and later steps work on the extended workbook.
                    workbookContainer.CustomWorkbook = CustomWorkbook;
                }
                // Uses the diff taken before any insertion above. It fires when custom-only
                // sub-year forecast columns fall in the custom workbook's last fiscal year and the
                // new workbook's last fiscal year is later and has no sub-periods.
                if (CustomChanges.WorksheetDetectedChanges["Model"].AddedCustomOnlySubyearForecastedColumns.Keys.Any(p => p.AnnualPeriod == customLastFyPeriod) && 
                    newLastFyPeriod.CompareTo(customLastFyPeriod)>0 && !newLastFyPeriod.ContainedPeriods.Any())
                {
                    int? yearFyAssumptionsToBeInserted = newLastFyPeriod.Year;
                    CustomWorkbook =
                        new CustomUpdaterWorkbook(
                            periodInserter.InsertPeriods(yearFyAssumptionsToBeInserted,
                                null,
                                autoAdjustYearTillToAnnual: false));
                    workbookContainer.CustomWorkbook = CustomWorkbook;
                }
                // The diff is rebuilt so CustomChanges matches the possibly extended custom
                // workbook before MainExtrapolator is created.
                CustomChanges = DiffCustomWorkbook();
            }
        }

        /// <summary>
        /// Checks for Drop-In sheets in the custom workbook by checking the metadata names on the sheet.
        /// If a Drop-In sheet is encountered, sends info to Segment and logs to the info level.
        /// </summary>
        /// <param name="customWorkbook"></param>
        private void IdentifyDropInSheetsEncountered(CustomUpdaterWorkbook customWorkbook)
        {
            foreach (var worksheet in customWorkbook.Workbook.GetWorksheets())
            {
                string worksheetName = worksheet.Name;
                string dropInSheetTypeNameKey = "AA.DropInSheetType";
                string dropInSheetVersionNameKey = "AA.DropInSheetVersion";
                XlInterface.IName dropInSheetTypeName = customWorkbook.NamesManager.GetName(dropInSheetTypeNameKey, worksheetName);
                XlInterface.IName dropInSheetVersionName = customWorkbook.NamesManager.GetName(dropInSheetVersionNameKey, worksheetName);

                if (dropInSheetTypeName != null && dropInSheetVersionName != null)
                {
                    // A direct cast; a null value passes through as null, but a non-string value
                    // would throw.
                    string dropInSheetType = (string)dropInSheetTypeName.RefersToValue;
                    string dropInSheetVersion = (string)dropInSheetVersionName.RefersToValue;

                    // send Segment event for Drop-In Sheet encountered
                    Dictionary<string, object> properties = new Dictionary<string, object>()
                    {
                        { "DropInSheetType", dropInSheetType },
                        { "DropInSheetVersion", dropInSheetVersion }
                    };

                    if (!string.IsNullOrEmpty(dropInSheetType) && !string.IsNullOrEmpty(dropInSheetVersion))
                    {
                        ToolkitSegmentWrapper.Track(UserProfile, "Updater DropIn Sheet Encountered", properties.WithSessionIds(fileOperationSessionId));
                    }

                    logger.Information("Drop-In Sheet encountered: {DropInSheetType}, {DropInSheetVersion}",
                        properties["DropInSheetType"], properties["DropInSheetVersion"]);
                }
            }
        }

        /// <summary>
        /// Sends an event only when at least one merge conflict was counted, reporting the total
        /// alongside how many were decided for the new side and for the custom side.
        /// </summary>
        private void TrackMergeConflicts()
        {
            if (MainExtrapolator.ConflictCellsHelper.MergeConflictClient.MergeConflictCount != 0)
            {
                var properties = new Dictionary<string, object>();
                properties.Add("merge_conflicts", MainExtrapolator.ConflictCellsHelper.MergeConflictClient.MergeConflictCount);
                properties.Add("new_decision", MainExtrapolator.ConflictCellsHelper.MergeConflictClient.MergeConflictNewDecisionCount);
                properties.Add("custom_decision", MainExtrapolator.ConflictCellsHelper.MergeConflictClient.MergeConflictCustomDecisionCount);

                ToolkitSegmentWrapper.Track(UserProfile, "Merge Conflicts Tracked", properties.WithSessionIds(fileOperationSessionId));
            }
        }

        /// <summary>
        /// Copies an actual theme to the result workbook from custom. If the theme was not copied, the result workbook would fallback to Aspose's default theme which includes a white logo in the schedule workbook header.
        /// </summary>
        private void CopyThemeFromCustomWorkbookToResultWorkbook()
        {
            // Both workbooks must be Aspose.Workbook wrappers for these casts to succeed; the
            // theme is copied between the underlying Aspose workbooks.
            var customModel = (Aspose.Workbook)CustomWorkbook.Workbook;
            ((Aspose.Workbook)ResultWorkbook.Workbook).Self.CopyTheme(customModel.Self);
        }

        /// <summary>
        /// Copies an actual theme to the variance report from custom.
        /// If the theme was not copied, the variance report would fallback to default theme which includes a white logo and a white background
        /// </summary>
        private void CopyThemeFromWorkbookToVarianceReport(VarianceReport varianceReport)
        {
            // Same cast requirement as above, applied to the variance report's workbook.
            var customModel = (Aspose.Workbook)CustomWorkbook.Workbook;
            ((Aspose.Workbook)varianceReport.VarianceReportWorkbook).Self.CopyTheme(customModel.Self);
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing has subscribed to
        /// UpdaterCompletedEvent.
        /// </summary>
        private void CreateSuccessfulUpdaterRunEvent(CustomWorkbookDetectedChanges customChanges, int repositionedRowsCount)
        {
            UpdaterCompletedEvent?.Invoke(this, new UpdaterCompletedEvent(workbookContainer, ApplicationVersion, CustomWorkbookIsGrouped, Options.PreserveDrivers, Options.CreateVarianceReport, customChanges, repositionedRowsCount));
        }

        /// <summary>
        /// Raised once per successful run from RunUpdaterAfterCheck, after row repositioning and
        /// before the heat map and theme copy.
        /// </summary>
        public event EventHandler<UpdaterCompletedEvent> UpdaterCompletedEvent;
    }
}
