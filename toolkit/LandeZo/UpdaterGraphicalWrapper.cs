/*
 * Runs one model update from a desktop UI and turns its outcome into files, dialogs, logs,
 * analytics events and optional support emails. RunHandledUpdaterAsync is the entry point. It
 * calls RunUpdaterWrapper, which calls RunUpdater to load the custom, original and new workbooks,
 * offer a color-scheme translation and run UpdaterMain. The wrapper then saves the result workbook
 * and an optional variance report and shows warnings. Failures come back to
 * HandleToolkitException, which picks a dialog and may email support. The workbookContainer field,
 * set during RunUpdater, is shared by the warning, translation and error-tracking methods. The
 * FileOperationSessionId is attached to every analytics event.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.Exceptions;
using FileManagement;
using MdsRequests.Auth.App;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Updater;
using Updater.AnalyticEvents;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using Serilog;
using ToolkitUtilities.Logging;
using ToolkitUtilities.Segment;
using ToolkitUtilities.UIServiceInterfaces;
using ToolkitUtilities;
using ToolkitUtilities.Emailing;
using System.IO;
using ToolkitUtilities.Exceptions;
using System.Globalization;

using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.WorkbookFetcher;
using Updater.DiagnosticEvents.WorkbookLoadingEvents;
using Updater.VariantPreferenceFetcher;
using Updater.Utilities;
using XlInterface;
using RestSharp.Extensions;

namespace LandeZo
{
    public class UpdaterGraphicalWrapper
    {
        public string ApplicationName { get; } = "Updater";
        private const string FailedToSaveFileDialogBoxTitle = "File Save Error";
        /// <summary>
        /// Stays null until RunUpdater loads the workbooks. The error-tracking path reads it with
        /// null-conditionals because a failure can happen before it is set.
        /// </summary>
        private UpdaterWorkbookContainer workbookContainer;

        /// <summary>
        /// Re-raised from UpdaterMain's own completion event with this wrapper as sender and empty
        /// args, so subscribers get no update details.
        /// </summary>
        public event EventHandler UpdateCompletedEvent;

        private readonly StatusEventHandler statusEventHandler;

        private readonly IUIService uiService;
        private readonly InMemorySink inMemoryLogs;
        private string CustomWorkbookPath { get; }
        private UpdaterOptions UpdaterOptions { get; }
        protected ILogger Logger { get; }
        /// <summary>
        /// Created once per wrapper instance, so every run made through the same instance reports
        /// the same session id to analytics.
        /// </summary>
        protected Guid FileOperationSessionId { get; }
        public UserProfile UserProfile { get; }
        public string ApplicationVersion { get; }
        public EmailClient EmailClient { get; }
        /// <summary>
        /// Holds the Message of the last exception passed to HandleToolkitException. It is not
        /// cleared between runs.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// When true, the saved result workbook and any variance report are opened in Excel after
        /// the update.
        /// </summary>
        private bool UpdateSingleModel = true;

        public UpdaterGraphicalWrapper(
            IUIService uiService,
            UpdaterOptions updaterOptions,
            UserProfile userProfile,
            string customWorkbookPath,
            ILogger logger,
            InMemorySink inMemorySink,
            string applicationVersion,
            bool updateSingleModel,
            ApplicationType applicationType,
            StatusEventHandler statusEventHandler = null,
            string supportEmailRecipients = null)
        {
            this.uiService = uiService;
            inMemoryLogs = inMemorySink;
            this.statusEventHandler = statusEventHandler;
            CustomWorkbookPath = customWorkbookPath;
            UpdaterOptions = updaterOptions;
            UpdateSingleModel = updateSingleModel;
            FileOperationSessionId = Guid.NewGuid();
            UserProfile = userProfile;
            ApplicationVersion = applicationVersion;
            Logger = logger;
            // The email client is built once here from the same UI service, logger and profile.
            // Both the model-update request and the support email go through it.
            EmailClient = new EmailClient(uiService, logger, userProfile, ApplicationName, ApplicationVersion, supportEmailRecipients, applicationType);
            // This is a static setting on AddressParser, so it takes effect for the whole process,
            // not just this wrapper.
            AddressParser.EnableCaching = true;
        }

        /// <summary>
        /// Returns Cancelled, Failed or Success instead of throwing for most errors. Success means
        /// the result was saved; a missing variance report is handled inside the run and does not
        /// change the outcome.
        /// </summary>
        public async Task<UpdaterGraphicalWrapperResult> RunHandledUpdaterAsync(
            CustomUpdaterWorkbook customWorkbookFromOneDrive = null,
            string newWorkbookPath = null,
            string originalWorkbookPath = null,
            string resultWorkbookPath = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                await RunUpdaterWrapper(cancellationToken, customWorkbookFromOneDrive, newWorkbookPath, originalWorkbookPath, resultWorkbookPath);
            }
            catch (OperationCanceledException)
            {
                // A cancellation from either ThrowIfCancellationRequested check in RunUpdater ends
                // up here. That includes the check after the update ran, so no result is saved.
                return UpdaterGraphicalWrapperResult.Cancelled;
            }
            catch (BaseWpErrorException)
            {
                // BaseWpErrorException is not handled here and goes to the caller unchanged, so
                // the caller must deal with it.
                throw;
            }
            catch (Exception ex)
            {
                uiService.SetCursor(Cursor.Default);
                if (Debugger.IsAttached)
                {
                    // With a debugger attached the exception is rethrown instead of being shown in
                    // a dialog, so it breaks at the throw site.
                    throw;
                }

                // The workbook path reported for the error is the full name of the workbook passed
                // in, when there is one; otherwise it is the path given to the constructor.
                if (customWorkbookFromOneDrive != null)
                {
                    string customWorkbookPathOneDrive = customWorkbookFromOneDrive.Workbook.FullName;
                    // Demystify rewrites the async stack trace into a readable form before it is
                    // logged, tracked and emailed. The in-memory log is passed as the diagnostics
                    // text for a support email.
                    await HandleToolkitException(ex.Demystify(), customWorkbookPathOneDrive, inMemoryLogs.FormattedLog);
                }
                else
                {
                    await HandleToolkitException(ex.Demystify(), CustomWorkbookPath, inMemoryLogs.FormattedLog);
                }

                return UpdaterGraphicalWrapperResult.Failed;
            }
            return UpdaterGraphicalWrapperResult.Success;
        }

        private async Task RunUpdaterWrapper(
            CancellationToken cancellationToken,
            CustomUpdaterWorkbook customWorkbookFromOneDrive = null,
            string newWorkbookPath = null,
            string originalWorkbookPath = null,
            string resultWorkbookPath = null)
        {
            // The result path is worked out after the update. An explicit resultWorkbookPath wins;
            // otherwise the path is derived from the custom workbook path.
            UpdaterResult updaterResult = await RunUpdater(customWorkbookFromOneDrive, cancellationToken, newWorkbookPath, originalWorkbookPath, resultWorkbookPath);
            string resultFilePath = GetResultFilePath(resultWorkbookPath, CustomWorkbookPath);

            // The save is a local function so the retry below reuses it. It captures
            // resultFilePath by reference, so the retry writes to the reassigned path.
            void trySaveResultWorkbook() => updaterResult.ResultWorkbook.Workbook.SaveCopyAs(resultFilePath);
            try
            {
                trySaveResultWorkbook();
            }
            catch (Exception initialException)
            {
                try
                {
                    Logger.Error(initialException, $"Initial attempt to save result workbook to '{resultFilePath}' failed");

                    // Only one retry is made, to a location the user picks. Any exception here,
                    // including one from the dialog, becomes CouldNotSaveResultException carrying
                    // the path in effect at that point. HandleToolkitException shows a
                    // save-permission message for that exception.
                    resultFilePath = GetDifferentSaveLocation(resultFilePath);
                    trySaveResultWorkbook();
                }
                catch (Exception exception)
                {
                    throw new CouldNotSaveResultException(exception, resultFilePath);
                }
            }

            // Warnings run only after the result has been saved, because they describe the saved
            // outcome.
            IssueWarnings();

            if (UpdateSingleModel)
            {
                ExcelFileOpener.OpenFile(resultFilePath, Logger);
            }

            if (updaterResult.VarianceReportRequired)
            {
                // A required but missing variance report is passed straight to
                // HandleToolkitException instead of being thrown. The user is told and may email
                // support, but the run still counts as Success.
                if (updaterResult.VarianceReport is null)
                {
                    await HandleToolkitException(
                        new VarianceReportFailureException("Error: Variance Report creation failed after the update.", "Solution: Support can help you generate a Variance Report. Please send your model for assistance."),
                        CustomWorkbookPath);
                }
                else if (UpdaterOptions.CreateVarianceReport)
                {
                    // The report is only saved when the user's options ask for it. If a report is
                    // required but CreateVarianceReport is false, nothing is saved and nothing is
                    // logged.
                    string varianceReportPath = ToolkitFileUtils.GetVarianceReportPath(resultFilePath, CustomWorkbookPath);
                    updaterResult.VarianceReport.VarianceReportWorkbook.SaveCopyAs(varianceReportPath);
                    if (UpdateSingleModel)
                    {
                        ExcelFileOpener.OpenFile(varianceReportPath, Logger);
                    }
                }
            }
            else
            {
                Logger?.Information($"Variance report not generated due to the MrqPeriod in the original and result workbooks being the same or client options, CreateVarianceReport: {UpdaterOptions.CreateVarianceReport} , CreateVarianceTab  {UpdaterOptions.CreateVarianceTab}");
            }
        }

        /// <summary>
        /// The steps run in a fixed order: load the workbooks, offer a color translation, clean up
        /// names, build and run UpdaterMain, then check for a year-end change. The translation and
        /// cleanup both need workbookContainer, which is only set once loading is done.
        /// </summary>
        private async Task<UpdaterResult> RunUpdater(
            CustomUpdaterWorkbook customWorkbook,
            CancellationToken cancellationToken,
            string newWorkbookPath = null,
            string originalWorkbookPath = null,
            string resultWorkbookPath = null)
        {
            var stopWatch = new Stopwatch();
            Logger.Information("Updater Started");
            Logger.Information("Options: " + 
                $"CreateVarianceReport={UpdaterOptions.CreateVarianceReport}, " +
                $"PreserveDrivers={UpdaterOptions.PreserveDrivers}");

            uiService.SetCursor(Cursor.Wait);
            stopWatch.Start();

            cancellationToken.ThrowIfCancellationRequested();
            // Offline mode needs both paths. If only one of newWorkbookPath or
            // originalWorkbookPath is given, the workbooks are downloaded instead and the given
            // path is ignored.
            var isOffline = newWorkbookPath != null && originalWorkbookPath != null;
            // Loading is moved off the calling thread with Task.Run, and so are building and
            // running UpdaterMain below, so the UI thread is not blocked.
            workbookContainer = await Task.Run(() => LoadWorkbooks(customWorkbook, newWorkbookPath, originalWorkbookPath, isOffline));

            string customWorkbookCsin = workbookContainer?.CustomWorkbook?.Meta.Csin;
            var props = new Dictionary<string, object>
                {
                    { "isOffline", isOffline },
                    { "newWorkbookPath", newWorkbookPath },
                    { "originalWorkbookPath", originalWorkbookPath },
                    { "customWorkbookCsin", customWorkbookCsin },
                    { nameof(UpdaterOptions.PreserveRowPositioning).ToCamelCase(CultureInfo.InvariantCulture), UpdaterOptions.PreserveRowPositioning },
                    { nameof(UpdaterOptions.PreserveCustomColumns).ToCamelCase(CultureInfo.InvariantCulture), UpdaterOptions.PreserveCustomColumns },
                };
            ToolkitSegmentWrapper.Track(UserProfile, "Updater Started", props.WithSessionIds(FileOperationSessionId));

            await TranslateToClassicColorSchemeIfRequired();
            // Duplicate worksheet-scoped names are removed from the custom workbook, which may
            // have just been color-translated, before UpdaterMain is built from the container.
            NamesHelper.DeleteDuplicateWorksheetScopedNames(workbookContainer.CustomWorkbook.Workbook);

            var updater = await Task.Run(
                () => new UpdaterMain(workbookContainer,
                                      UserProfile,
                                      ApplicationVersion,
                                      UpdaterOptions,
                                      Logger,
                                      FileOperationSessionId,
                                      statusEventHandler,
                                      null,
                                      cancellationToken)
                );
            // Both handlers are attached before Run is called, so the completion event raised
            // during the run is tracked and passed on.
            updater.UpdaterCompletedEvent += SendUpdaterCompletedTrack;
            updater.UpdaterCompletedEvent += RaiseUpdateCompletedEvent;

            var updaterResult = await Task.Run(() => updater.Run());

            // The warning appears only when the update moved the model into a transition period:
            // the custom workbook was not in one and the result workbook is.
            if (!updater.CustomWorkbook.ModelVersion.Period.IsTransition && updater.ResultWorkbook.ModelVersion.Period.IsTransition)
            {
                await uiService.ShowModalDialogAsync("Warning!", $"This model ({Path.GetFileName(CustomWorkbookPath)}) has been adjusted for a year end change. Please review the model closely following this update.", DialogIcon.Warning);
            }

            Logger.Information("Update took {ElapsedUpdateTimeMs} ms", stopWatch.ElapsedMilliseconds);

            uiService.SetCursor(Cursor.Default);
            Logger.Information("Updater Completed Successfully");

            string resultFilePath = GetResultFilePath(resultWorkbookPath, CustomWorkbookPath);
            // This check runs after the update has finished. A cancellation that arrived during
            // the run still throws here and discards the result before anything is saved.
            cancellationToken.ThrowIfCancellationRequested();
            return updaterResult;
        }

        /// <summary>
        /// CustomIsMostRecentVersionException only offers a model-update request and is neither
        /// logged as an error nor tracked. Every other exception is logged, tracked as "Updater
        /// Error", and then shown in a dialog.
        /// </summary>
        public async Task HandleToolkitException(Exception ex, string customWorkbookPath, string diagnosticsString = null, string customMessage = null, bool isStaff = false)
        {
            ErrorMessage = ex.Message;
            switch (ex)
            {
                case CustomIsMostRecentVersionException modelErrorCode:
                    Logger.Warning(ex, $"CustomIsMostRecentVersionException thrown. Workbook: '{customWorkbookPath}'");
                    await HandleModelUpdateRequest(modelErrorCode);
                    break;
                default:
                    LogToolkitError(ex, customWorkbookPath);
                    SendToolkitErrorSegmentEvent(ex);
                    switch (ex)
                    {
                        // Both exception families and the default case share the same
                        // ask-and-email path; only a failed save gets its own message without an
                        // email offer.
                        case BaseToolkitException _:
                        case BaseLanvoraException _:
                            await AskAndSendToolkitError(customWorkbookPath, diagnosticsString, ex, customMessage, isStaff: isStaff);
                            break;
                        case CouldNotSaveResultException resultException:
                            // This message uses the constructor's workbook name, while the path
                            // shown comes from the exception, which may be a path the user picked
                            // on the retry.
                            string text = $"Update succeeded, but could not save the updated workbook ({Path.GetFileName(CustomWorkbookPath)}) to the following path:{Environment.NewLine}{Environment.NewLine}{resultException.FilePath}{Environment.NewLine}{Environment.NewLine}Please ensure that you have write permission on the folder your workbook is in, and that writes are not blocked by antivirus software.";
                            await uiService.ShowModalDialogAsync(FailedToSaveFileDialogBoxTitle, text, DialogIcon.Error);
                            break;
                        default:
                            await AskAndSendToolkitError(customWorkbookPath, diagnosticsString, ex, customMessage, isStaff: isStaff);
                            break;
                    }
                    break;
            }
        }

        private async Task HandleModelUpdateRequest(CustomIsMostRecentVersionException ex)
        {
            // An email is sent only if the user answers Yes. It carries the company name, ticker
            // and model version from the exception.
            if (await uiService.ShowYesNoModalDialogAsync("Dravovo Updater", ex.Message, DialogIcon.Information) ==
                YesNoDialogResult.Yes)
            {
                await EmailClient.TrySendModelUpdateRequestEmail(ex.CompanyName, ex.Ticker, ex.ModelVersion);
            }
        }

        private void LogToolkitError(Exception ex, string customWorkbookPath)
        {
            // Toolkit exceptions add their error code and message to the structured log. Other
            // exceptions log only the workbook path next to the exception.
            if (ex is BaseToolkitException toolkitException)
            {
                Logger.Error(ex,
                    "HandleToolkitException called. {toolkitErrorCode} {toolkitErrorDescription}. Workbook: '{customWorkbookPath}'",
                    toolkitException.ErrorCode,
                    toolkitException.Message,
                    customWorkbookPath);
            }
            else
            {
                Logger.Error(ex, "HandleToolkitException called. Workbook: '{customWorkbookPath}'", customWorkbookPath);
            }
        }

        private void SendToolkitErrorSegmentEvent(Exception ex)
        {
            var props = SegmentHelper.PropertyDictWithSessionIds(FileOperationSessionId);
            props.Add("exceptionType", ex.GetType().ToString());
            props.Add("message", ex.Message);
            props.Add("stackTrace", ex.StackTrace);
            props.Add("customWorkbookCsin", workbookContainer?.CustomWorkbook?.Meta.Csin);

            if (ex is BaseWpErrorException wpEx)
            {
                // The response object is built only from the status code, to get its success flag
                // and reason phrase. For example, 404 gives IsSuccessStatusCode false and the
                // phrase "Not Found".
                var responseMessage = new HttpResponseMessage(wpEx.StatusCode);
                props.Add("wpErrorCode", wpEx.ErrorCode);
                props.Add("wpResponseErrorMessage", wpEx.Message);
                props.Add("wpResponseIsSuccessful", responseMessage.IsSuccessStatusCode);
                props.Add("wpResponseStatusCode", wpEx.StatusCode);
                props.Add("wpResponseStatusDescription", responseMessage.ReasonPhrase);
            }

            // The errorCode properties are added only when a toolkit exception actually has a
            // code, so events for uncoded errors leave them out.
            if (ex is BaseToolkitException toolkitEx && toolkitEx.ErrorCode != null)
            {
                props.Add("errorCode", toolkitEx.ErrorCode);
                props.Add("errorCodeDescription", toolkitEx.Message);
            }

            ToolkitSegmentWrapper.Track(UserProfile, "Updater Error", props);
        }

        public async Task AskAndSendToolkitError(
            string customWorkbookPath,
            string diagnosticsString,
            Exception ex,
            string customMessage = null,
            string customErrorDescription = null,
            bool isStaff = false)
        {
            // When a customErrorDescription is given, GetFormattedErrorCode is skipped. That lets
            // the chart-series warning call this method with a null exception.
            string formattedErrorCode = string.IsNullOrEmpty(customErrorDescription)
                ? GetFormattedErrorCode(ex, isStaff)
                : customErrorDescription;
            // A customMessage replaces the formatted error text in the first dialog. The formatted
            // error code is still what goes into the email.
            var sendErrorEmail = await AreAuthorizedToSendEmail(string.IsNullOrEmpty(customMessage) ? formattedErrorCode : customMessage,
                                          DialogIcon.Error);

            if (sendErrorEmail)
            {
                await EmailClient.TrySendSupportEmail(diagnosticsString, ex, formattedErrorCode, true, customWorkbookPath);
            }
        }

        private void IssueWarnings()
        {
            IssueWarningNewSsw();
            IssueWarningInvalidChartSeries();
        }

        private void IssueWarningNewSsw()
        {
            // Uses workbookContainer, so it can only run after RunUpdater has set it.
            var newWorkbook = workbookContainer.NewWorkbook;
            var customWorkbook = workbookContainer.CustomWorkbook;
            var newSswsNotInCustom = new List<string>();
            foreach (var supplementalWsKey in newWorkbook.StandardSupplementalWorksheets.Keys)
            {
                // The result depends on how the worksheet is typed. A worksheet that is not a
                // QuavaNix.Construct.StandardWorksheet is never counted as new.
                var customWsSupplemental = customWorkbook.GetStandardWorksheet(supplementalWsKey);
                //Only true when the custom workbook doesn't have the supplemental worksheet. So, if we have a custom supplemental ws, then it won't be counted as new.
                if (customWsSupplemental == null ||
                    (customWsSupplemental is QuavaNix.Construct.StandardWorksheet customWs &&
                    !customWs.Metadata.WorksheetTypes.Contains(LanvoraNames.WorksheetStructure.WorksheetTypes.Supplemental)))
                {
                    newSswsNotInCustom.Add(supplementalWsKey);
                }
            }

            if (newSswsNotInCustom.Count > 0)
            {
                uiService.ShowModalDialogAsync("Supplemental Worksheet Inserted",
                    $"The {newSswsNotInCustom.CreateWorksheetListString()} has been upgraded ({Path.GetFileName(CustomWorkbookPath)}). Any customizations to this worksheet going forward will now be preserved by the Updater.",
                    DialogIcon.Warning);
            }
        }

        private async void IssueWarningInvalidChartSeries()
        {
            ResultUpdaterWorkbook resultWorkbook = workbookContainer.ResultWorkbook;
            // This warning does not come from an exception. It reuses the support-email flow with
            // a fixed description and the in-memory log as diagnostics.
            if (resultWorkbook.IssueInvalidChartSeriesWarning)
            {
                string listOfWorksheetsString = resultWorkbook.InvalidChartSeriesWorksheetNames.ToList().CreateWorksheetListString();
                string message = $"The update has completed successfully. " +
                    $"Please be aware, some cells referred to in charts on the " +
                    $"{listOfWorksheetsString} were deleted during the update. " +
                    $"Would you like to send your model to support for assistance reviewing these charts ?";
                string customErrorDescription = $"Invalid chart series value(s)";
                await AskAndSendToolkitError(CustomWorkbookPath, inMemoryLogs.FormattedLog, null, customMessage: message, customErrorDescription: customErrorDescription);
            }
        }

        /// <summary>
        /// Prompts users to send their model to Lanvora in case of an issue being encountered during an update. Returns a boolean to indicate if they are authorized to do so.
        /// </summary>
        private async Task<bool> AreAuthorizedToSendEmail(string errorMessage, DialogIcon icon)
        {
            // The user must answer Yes twice, and the second prompt names the workbook file. The
            // choices are tracked either way.
            YesNoDialogResult dialogResult =
                await uiService.ShowYesNoModalDialogAsync("Dravovo Updater", errorMessage, icon);

            // It starts as No so the tracked confirmation reads false when the second prompt was
            // never shown.
            YesNoDialogResult dialogConfirmToSend = YesNoDialogResult.No;
            if (dialogResult == YesNoDialogResult.Yes)
            {
                dialogConfirmToSend = await uiService.ShowYesNoModalDialogAsync("Dravovo Updater",
                    $"Please confirm that you would like to send your model ({Path.GetFileName(CustomWorkbookPath)}) to Lanvora.",
                    DialogIcon.Information);
            }

            SegmentTrackUserDecisionToSendModel(dialogResult, dialogConfirmToSend);
            return dialogResult == YesNoDialogResult.Yes && dialogConfirmToSend == YesNoDialogResult.Yes;
        }

        private string GetDifferentSaveLocation(string resultFilePath)
        {
            // Returns null when the user closes the dialog without choosing OK.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = "Failed to save file. Please choose a new location.";
            saveFileDialog.FileName = Path.GetFileName(resultFilePath);
            // The filter lists only .xlsx and .xlsm. The default file name is the one from the
            // failed save.
            saveFileDialog.Filter = "Excel Workbook (*.xlsx)|*.xlsx|Excel Macro-Enabled Workbook (*.xlsm)|*.xlsm";
            System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return saveFileDialog.FileName;
            }
            return null;
        }

        private void SegmentTrackUserDecisionToSendModel(YesNoDialogResult dialogInitialResult, YesNoDialogResult dialogConfirm)
        {
            ToolkitSegmentWrapper.Track(UserProfile,
                "Send Model Decision",
                new Dictionary<string, object>
                {
                    { "initiallyAgreedToSend", dialogInitialResult == YesNoDialogResult.Yes},
                    { "confirmedToSend", dialogConfirm == YesNoDialogResult.Yes },
                }.WithSessionIds(FileOperationSessionId));
        }

        /// <summary>
        /// Picks one of three message layouts. A BaseLanvoraException that is not a
        /// BaseToolkitException and has no Solution uses the unclassified layout. Any other
        /// BaseLanvoraException uses the detailed layout. Everything else uses the generic runtime
        /// layout.
        /// </summary>
        private string GetFormattedErrorCode(Exception exception, bool isStaff)
        {
            string FormatErrorCode(BaseLanvoraException ex, bool isStaff)
            {
                return "Error code: "
                    + ex.ErrorCode +
                    " ("
                        + ex.ErrorTitle
                    + ")"
                    + Environment.NewLine
                    + " "
                    + Environment.NewLine
                    + ex.Message
                    + Environment.NewLine
                    + (isStaff ? Environment.NewLine + ex.ExtraInfo + Environment.NewLine + Environment.NewLine : Environment.NewLine)
                    + (ex.Solution != null ? ex.Solution + Environment.NewLine + Environment.NewLine : string.Empty)
                    + "Would you like to send your model to Support for assistance?";
            }

            string RunTimeError(Exception ex, bool isStaff)
            {
                return "The update could not be completed. " + Environment.NewLine + " " + Environment.NewLine + 
                    (isStaff ? Environment.NewLine + "Original error is: " + Environment.NewLine + ex.Message : string.Empty) +
                    Environment.NewLine + Environment.NewLine + "Would you like to send your model to Support for assistance in updating the model?";
            }

            string UnclassifiedError(BaseLanvoraException ex, bool isStaff)
            {
                // The code shown falls back to "1.1.0" when none is set, but the title is always
                // looked up for "1.1.0". For example, an exception coded "1.1.1" gets the code
                // "1.1.1" with the "1.1.0" title.
                string errorCode = ex == null || string.IsNullOrEmpty(ex.ErrorCode) ? "1.1.0" : ex.ErrorCode;
                return "Error code: " + errorCode + " (" + ToolkitErrorCodeExceptionHelper.ErrorTitles["1.1.0"] + ")" + Environment.NewLine + " " + Environment.NewLine +
                    "The update could not be completed. " + Environment.NewLine + " " + Environment.NewLine +
                    (isStaff ? Environment.NewLine + "Original error is: " + Environment.NewLine + ex.Message + (!string.IsNullOrEmpty(ex.ExtraInfo) ? Environment.NewLine + ex.ExtraInfo : string.Empty) + Environment.NewLine + Environment.NewLine : string.Empty) +
                    "Would you like to send your model to Support for assistance in updating the model?";
            }

            if (exception is BaseLanvoraException lanvoraException && lanvoraException is not BaseToolkitException)
            {
                if(lanvoraException?.Solution is null)
                {
                    // This writes to the exception object itself, so its ErrorCode stays "1.1.1"
                    // for anything that reads it later, such as the support email.
                    lanvoraException.ErrorCode = "1.1.1";
                    return UnclassifiedError(lanvoraException, isStaff);
                }
            }

            switch (exception)
            {
                // A BaseToolkitException reaches this switch unchanged. It uses FormatErrorCode if
                // it is also a BaseLanvoraException, and RunTimeError otherwise.
                case BaseLanvoraException ex:
                    return FormatErrorCode(ex, isStaff);
                default:
                    return RunTimeError(exception, isStaff);
            }
        }

        private UpdaterWorkbookContainer LoadWorkbooks(
            CustomUpdaterWorkbook customWorkbook,
            string newWorkbookPath,
            string originalWorkbookPath,
            bool isOffline)
        {
            Logger.Information("About to load custom workbook from {CustomWorkbookPath}", CustomWorkbookPath);
            // If no workbook was passed in, the custom workbook is loaded from the constructor
            // path. Duplicate worksheet names are removed, and the names are mapped to custom
            // names and then changed to original names before wrapping.
            if (customWorkbook is null)
            {
                var aspW = new Aspose.Workbook(CustomWorkbookPath);
                NamesHelper.RemoveDuplicateWsNames(aspW);
                WorksheetNameMapper.MapToCustomWorksheetNames(aspW);
                WorksheetNameMapper.ChangeToOriginalWorksheetNames(aspW);
                var iW = new LanvoraWorkbook(aspW);
                customWorkbook = new CustomUpdaterWorkbook(iW);
            }
            Logger.Information(new CustomWorkbookLoadedEvent(customWorkbook));
            // Tracked before the other two workbooks are loaded, so the event is still sent if
            // loading or downloading them fails.
            TrackSegmentCustomWorkbookInfo(customWorkbook);

            OriginalUpdaterWorkbook originalWorkbook;
            NewUpdaterWorkbook newWorkbook;
            if (isOffline)
            {
                statusEventHandler?.Send("Loading New and Original Workbooks");
                Logger.Information("Loading new and original files from disk (offline update)");
                originalWorkbook = new OriginalUpdaterWorkbook(originalWorkbookPath);
                Logger.Information(new OriginalWorkbookLoadedEvent(originalWorkbook));
                newWorkbook = new NewUpdaterWorkbook(newWorkbookPath);
                Logger.Information(new NewWorkbookLoadedEvent(newWorkbook));
            }
            else
            {
                // The temporary directory holds the downloaded files. The manager is disposed when
                // this block ends, after both workbooks have been built from those files.
                using var tempFileManager = new TempFileManager();
                var workbookFetcher = new WorkbookFetcher(UserProfile.Jwt, Logger);
                statusEventHandler?.Send("Downloading New and Original Workbooks");
                Logger.Information("Fetching new and original files (online update)");
                // The request is based on the custom workbook's id, model version, period order,
                // whether it has a Drivers sheet, and its own color scheme.
                var originalAndNewWorkbookPath = workbookFetcher.FetchNewAndOriginalFiles(tempFileManager.InstanceTempDir, customWorkbook.Meta.Csin, customWorkbook.ModelVersion, customWorkbook.PeriodOrderType, customWorkbook.HasWorksheet("Drivers"), customWorkbook.ModelColorScheme);

                statusEventHandler?.Send("Loading New and Original Workbooks");
                originalWorkbook = new OriginalUpdaterWorkbook(originalAndNewWorkbookPath.OriginalWorkbookPath);
                Logger.Information(new OriginalWorkbookLoadedEvent(originalWorkbook));
                newWorkbook = new NewUpdaterWorkbook(originalAndNewWorkbookPath.NewWorkbookPath);
                Logger.Information(new NewWorkbookLoadedEvent(newWorkbook));
            }

            // The fourth container slot is left null here.
            return new UpdaterWorkbookContainer(customWorkbook, originalWorkbook, newWorkbook, null);
        }

        //Moving this into its own method as this is the only async member of LoadWorkbooks() method.
        private async Task TranslateToClassicColorSchemeIfRequired()
        {
            var sw = Stopwatch.StartNew();
            // The variant preference is fetched before anything else. Its color scheme, the
            // workbook's color scheme and whether that variant is available decide whether a
            // translation is offered.
            var variantPreference = await new VariantPreferenceFetcher(UserProfile.Jwt).GetVariantPreferenceAsync();
            Logger.Information($"Fetching variant preference ({variantPreference}) took {sw.ElapsedMilliseconds}ms");

            var wpFetcher = new WorkbookFetcher(UserProfile.Jwt, Logger);
            var isLanvoraAvailableOnWp = wpFetcher.IsWorkbookAvailableOnWp(
                workbookContainer.CustomWorkbook.Meta.Csin,
                workbookContainer.CustomWorkbook.ModelVersion,
                LanvoraWorkbookExtensions.PeriodOrderType(workbookContainer.CustomWorkbook),
                workbookContainer.CustomWorkbook.HasDriversWorksheet(),
                variantPreference.ModelColorScheme);

            bool requiresTranslation =
                ModelColorSchemeUtilities.IsClassicTranslationRequired(
                    variantPreference.ModelColorScheme,
                    workbookContainer.CustomWorkbook.ModelColorScheme,
                    isLanvoraAvailableOnWp);

            if (requiresTranslation)
            {
                // The dialog names only the Model sheet, plus Drivers when the workbook has that
                // sheet.
                var translateApplicableWorksheetsList = !workbookContainer.CustomWorkbook.HasDriversWorksheet() ? new List<string> { "Model" } : new List<string> { "Drivers", "Model" };

                var dialogResult = await uiService.ShowYesNoModalDialogAsync(
                   ModelColorSchemeUtilities.ColorTranslationDialogBoxCaption,
                   ModelColorSchemeUtilities.GetColorTranslationDialogBoxText(translateApplicableWorksheetsList),
                   DialogIcon.Question);

                if (dialogResult == YesNoDialogResult.Yes)
                {
                    Logger.Information("Translating model color scheme from Lanvora to Classic");
                    ModelColorSchemeUtilities.TranslateLanvoraToClassic(workbookContainer);
                }

                // The decision is tracked for both Yes and No, but only when a translation was
                // offered.
                TrackSegmentWorkbookTranslationDecision(dialogResult);
            }
        }

        private void TrackSegmentWorkbookTranslationDecision(YesNoDialogResult result)
        {
            ToolkitSegmentWrapper.Track(UserProfile,
                "Workbook Translation Decision Encountered",
                new Dictionary<string, object>
                {
                    { "confirmedTranslation", result == YesNoDialogResult.Yes},
                }.WithSessionIds(FileOperationSessionId));
        }

        private void RaiseUpdateCompletedEvent(object sender, UpdaterCompletedEvent e)
        {
            // The UpdaterCompletedEvent argument is dropped. Only SendUpdaterCompletedTrack
            // forwards its Props.
            UpdateCompletedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void TrackSegmentCustomWorkbookInfo(CustomUpdaterWorkbook customWorkbook)
        {
            var props = new Dictionary<string, object>
            {
                   { "companyName", customWorkbook.Meta.CompanyName },
                   { "csin", customWorkbook.Meta.Csin },
                   { "modelVersion", customWorkbook.Meta.ModelVersion },
                   { "hasVarianceReportWorksheet", customWorkbook.Workbook.CheckWorksheetExists("Variance Report") },
            };
            ToolkitSegmentWrapper.Track(UserProfile, "Updater Loaded Custom Workbook", props.WithSessionIds(FileOperationSessionId));
        }

        private void SendUpdaterCompletedTrack(object sender, UpdaterCompletedEvent e)
        {
            // Adds the wrapper's session id to the properties UpdaterMain supplied, so completion
            // links to the other events of the same session.
            ToolkitSegmentWrapper.Track(UserProfile, "Updater Completed", e.Props.WithSessionIds(FileOperationSessionId));
        }

        private string GetResultFilePath(string resultWorkbookPath, string customWorkbookPath)
        {
            // An empty resultWorkbookPath counts as missing. Either way the path goes through
            // GetResultsWorkbookPath, so the base path is never used as-is.
            return !string.IsNullOrEmpty(resultWorkbookPath)
                ? ToolkitFileUtils.GetResultsWorkbookPath(resultWorkbookPath)
                : ToolkitFileUtils.GetResultsWorkbookPath(customWorkbookPath);
        }
    }
}
