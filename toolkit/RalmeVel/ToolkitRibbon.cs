using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Authentication;
using QuavaNix;
using QuavaNix.LanvoraWorkbookExtensions;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using RalmeVel.ChangeLog;
using LandeZo;
using DataBridge;
using DropInTemplateTool;
using DropInTemplateTool.DropInTemplateFetcher;
using FunctionsMapper;
using FunctionsMapper.Constructs;
using FunctionsMapper.Constructs.XmlStore;
using MdsRequests.Auth.App;
using Microsoft.Office.Tools.Ribbon;
using Serilog.Core;
using Serilog.Events;
using SourceFileAttribution;
using ToolkitCompatibilityChecks;
using ToolkitUtilities;
using ToolkitUtilities.Constructs;
using ToolkitUtilities.Emailing;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.FeatureFlags;
using ToolkitUtilities.Helpers;
using ToolkitUtilities.Logging;
using ToolkitUtilities.MDS;
using ToolkitUtilities.UIServiceInterfaces;
using ToolkitUtilities.WorkbookFetcher;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using UpdaterConflictWinForm;
using XlInterface;
using XlInterface.Utility.Extensions;
using Cursor = ToolkitUtilities.UIServiceInterfaces.Cursor;
using Message = ToolkitUtilities.AddinCommunication.Message;
using Name = Microsoft.Office.Interop.Excel.Name;
using ProtectedViewWindow = Microsoft.Office.Interop.Excel.ProtectedViewWindow;
using Range = Microsoft.Office.Interop.Excel.Range;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace RalmeVel
{
    public partial class ToolkitRibbon : RibbonBase
    {
        /// <summary>
        /// Used as the Sentry release prefix and as the default application name for support email
        /// clients.
        /// </summary>
        private const string ApplicationName = "Lanvora AddIn";
        /// <summary>
        /// InitializeLogger picks this file name when IsInternalSetup is true, and ExternalLogFile
        /// otherwise.
        /// </summary>
        private const string InternalLogFile = "addInUpdaterLogInternal.txt";
        private const string ExternalLogFile = "addInUpdaterLog.txt";
        /// <summary>
        /// EnableRibbonComponents compares the signed-in profile's company name with this value and
        /// hides the data bridge button on a match.
        /// </summary>
        private const string LannoNixProxyCompanyName = "LannoNix user";
        /// <summary>
        /// One UI service instance is shared by the updater wrapper, the email clients, the offline
        /// path picker, the period inserter and the cursor changes in the template menu.
        /// </summary>
        private readonly IUIService _uiService = new WinFormsUIService();
        private string _applicationVersion;
        /// <summary>
        /// Holds the short workbook Name, not the full path, and is only used to word the
        /// activation log message.
        /// </summary>
        private string _previousActiveWorkbook;
        /// <summary>
        /// Set from the EnableAddinCommunication feature flag after login; it gates addin
        /// communication on activation and whether the connect checkbox is persisted.
        /// </summary>
        private bool _combinedAddinsIsEnabled;
        /// <summary>
        /// Keyed by workbook FullName; the close handler closes the window if it is still alive and
        /// removes the entry.
        /// </summary>
        private readonly Dictionary<string, DataBridgeWindow> _dataBridgeWindow = new Dictionary<string, DataBridgeWindow>();
        /// <summary>
        /// Captured with _currentUpdatingWorkbook in SetUpdatingFlagsAtUpdateStart and cleared at
        /// the end; Application_SheetChange compares edits against it.
        /// </summary>
        private string _currentUpdatingWorkbookFullName;
        private Workbook _currentUpdatingWorkbook;
        /// <summary>
        /// Set on workbook open and activation; it is the key used for source file attribution,
        /// addin communication, the updater wrapper and loading the Aspose copy.
        /// </summary>
        private string _activeWorkbookFullName;
        /// <summary>
        /// Guards RunUpdaterAsync against a second concurrent run and decides whether the update or
        /// the cancel button is visible in RefreshRibbonUI.
        /// </summary>
        private bool _updateIsRunning;
        /// <summary>
        /// Mirrors the data bridge window's in-progress event so that activation does not re-enable
        /// its button during a run.
        /// </summary>
        private bool _dataBridgeUpdateIsRunning;
        /// <summary>
        /// Makes the edit-during-update warning show once per update: set at start, cleared by the
        /// first warning or at the end.
        /// </summary>
        private bool _warnEditingUserDuringUpdate;
        /// <summary>
        /// Becomes true only after the attribution provider is configured after login;
        /// InitializeSourceFileAttribution does nothing until then.
        /// </summary>
        private bool _sfaProviderIsSet;
        private bool _customColumnsSupportIsEnabled;
        /// <summary>
        /// A new source is created at each update start; it is cancelled by the cancel button, by
        /// failures and at the end, and its cancellation also stops the status-bar spinner.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private PeriodInserterUserControlHost _periodInserterControlHost;
        /// <summary>
        /// In-memory copy of the log events, fed by the logger and handed to the updater wrapper.
        /// </summary>
        private InMemorySink InMemoryLogs { get; } = new InMemorySink();

        private Serilog.ILogger _logger;
        private LoggingLevelSwitch _logLevelSwitch;
        private AuthenticationManager _authenticationManager;
        private IAuthenticationService _authenticationService;
        private DropInTemplateToolMain _dropInTemplateToolMain;
        private SearchAndDownloadManager _searchAndDownloadManager;
        private SourceFileAttributionManager _sourceFileAttributionManager;
        /// <summary>
        /// Initial count of 1, so at most one caller at a time gets past Wait in
        /// InitializeSourceFileAttribution.
        /// </summary>
        private SemaphoreSlim _sfaInitSemaphore = new SemaphoreSlim(1);
        public object GlobalConstatns { get; private set; }
        /// <summary>
        /// True when the resource environment is staging; this only selects the log file name.
        /// </summary>
        private bool IsInternalSetup => Properties.Resources.Environment == Utilities.Environments.STAGING;

        private const string FormulasAddindownloadLink = "https://appsource.microsoft.com/en-us/product/office/WA200004041";
        private const string HelpCenterUrl = "https://help.example/hc/en-us/articles/models";
        private const string FormulasLoadingScreenTip = "Loading Dravovo Formulas";
        /// <summary>
        /// Stored on each right-click so that the attribution context menu built after it can act
        /// on the clicked cells.
        /// </summary>
        private Range rightClickedCell;
        /// <summary>
        /// Tag given to the custom cell context-menu entry; ResetCellMenu finds and deletes it by
        /// this tag.
        /// </summary>
        private const string SFAMenuTag = "SFAMenu";
        private const string StatusBarUpdateFinished = "✔ Dravovo Update Finished.";
        private const string StatusBarUpdateFailed = "❌ Dravovo Update Failed";
        private const string StatusBarUpdateCancelled = "Dravovo Update Cancelled";
        private const string StatusBarAuthenticationError = "Authentication Error";
        public const string StatusBarLoggedIn = "Successfully Logged In, Please retry your operation...";
        private const string StatusBarInsertingDropInTemplate = "Dravovo: Inserting Drop-in Template...";
        private const string UnsavedWorkbookUpdateWarning = "There are unsaved changes to your workbook. Would you like to save before updating?";
        private const string UnsavedWorkbookPeriodInserterWarning = "There are unsaved changes in your workbook. Would you like to save before adding periods?";
        private const string UnsavedWorkbookRemoveHighlightWarning = "There are unsaved changes in your workbook. Would you like to save before removing the highlights?";
        private const string UnsavedWorkbookAuditSourcesWarning = "Workbook has unsaved changes. All changes must be saved to use Audit Sources.";
        private const string AuditSourcesLoadingScreenTip = "Loading sources";
        private const string DataBridgeDisabledScreenTip = "Try using the Updater tool to update Dravovo Models";
        private const string UpdaterDisabledScreenTip = "Try using the Data Bridge tool to update models you've created yourself";
        private const string AuditSoucesNotLanvoraWorkbookScreenTip = "Only available for Dravovo Models";

        private IContainer components;
        private NotifyIcon notifyIcon;
        private RibbonTab tab1;
        internal RibbonGroup importGroup;
        internal RibbonGroup dravovoFormulasGroup;
        internal RibbonGroup dravovoToolsGroup;
        internal RibbonGroup sourceDocumentsGroup;
        internal RibbonGroup supportOptionsGroup;
        internal RibbonGroup accountOptionsGroup;
        internal RibbonGroup dbGroup;
        internal RibbonGroup notificationGroup;
        internal RibbonCheckBox AddinsConnected;

        /// <summary>
        /// The ribbon factory must be passed to the base before InitializeComponent, because every
        /// control there is created through Factory.
        /// </summary>
        public ToolkitRibbon() : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies an updater state to the notification buttons. The two assignments before the
        /// switch are overridden by every branch. For example, NewVersionInstalledRestartNeeded
        /// leaves only the restart button visible, and any other non-NoUpdate state leaves only the
        /// new-version flag visible. The notification group is shown for those states but is not
        /// hidden again here for NoUpdate.
        /// </summary>
        private void RefreshUIFromState(object sender, Utilities.StateEventArgs e)
        {
            try
            {
                newVersionFlagButton.Visible = e.CurrentState != Utilities.State.NoUpdate;
                restartButton.Visible = e.CurrentState != Utilities.State.NoUpdate;
                switch (e.CurrentState)
                {
                    case Utilities.State.NoUpdate:
                        restartButton.Visible = false;
                        break;
                    case Utilities.State.NewVersionInstalledRestartNeeded:
                        newVersionFlagButton.Visible = false;
                        restartButton.Visible = true;
                        notificationGroup.Visible = true;
                        break;
                    default:
                        restartButton.Visible = false;
                        newVersionFlagButton.Visible = true;
                        notificationGroup.Visible = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Ribbon state errors are logged and swallowed so that a state change cannot throw
                // out of the event source.
                _logger.Error("Exception occured when changing the Ribbon state: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Releases per-workbook resources when Excel closes a workbook: attribution state, the
        /// data bridge window and the web-socket bookkeeping. It skips everything when logged out,
        /// and it does not touch Cancel, so the close always proceeds.
        /// </summary>
        private void Application_WorkbookCloseHandler(Workbook Wb, ref bool Cancel)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }

            // The raw Interop workbook is wrapped once and the same wrapper is passed to both
            // managers.
            Interop.Workbook wb = new Interop.Workbook(Wb);

            _sourceFileAttributionManager.HandleWorkbookClose(wb);
            // The entry is removed even when the window is already disposed, so a workbook
            // reopened under the same full name starts with no stale window.
            if (_dataBridgeWindow.ContainsKey(Wb.FullName))
            {
                if (!_dataBridgeWindow[Wb.FullName].IsDisposed)
                {
                    _dataBridgeWindow[Wb.FullName].CloseWindow();
                }
                _dataBridgeWindow.Remove(Wb.FullName);
            }

            Globals.ThisAddIn.webSocketConnectionManager.HandleWorkbookClose(wb);
        }

        /// <summary>
        /// On open, records the workbook as active, refreshes the ribbon and template group,
        /// removes duplicate worksheet-scoped names, and starts the model-update check. Exceptions
        /// are logged as warnings so that opening never fails because of the add-in.
        /// </summary>
        private void Application_WorkbookOpenHandler(Workbook openedWorkbook)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }

            try
            {
                // Copies under this temp subfolder come from
                // GetAsposeIWorkbookAndResultFilePathFromWorkbook when it loads OneDrive
                // workbooks, so they get no ribbon initialization.
                if (openedWorkbook.FullName.Contains(Path.Combine(Path.GetTempPath(), "lanvora")))
                {
                    _logger.Information($@"Temporary workbook detected. Skipping opening initialization for {openedWorkbook.FullName}.");
                    return;
                }

                _activeWorkbookFullName = openedWorkbook.FullName;
                _logger.Information($@"{_activeWorkbookFullName} opened and set as active workbook.");

                // RefreshRibbonUI runs first and may re-enable the buttons; the template group is
                // then enabled with an empty supertip before the slower steps.
                RefreshRibbonUI();
                RefreshTemplateInserterGroup(true, "");
                DeleteDuplicateWsNames(openedWorkbook);
                // This is async void, so the handler returns at its first await and the update
                // balloon, if any, appears later.
                CheckModelUpdateAvailablity();
            }
            catch (Exception ex)
            {
                _logger.Warning($@"Exception occured during opening the workbook: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// On activation, records the workbook as active, starts source file attribution, switches
        /// the updater and data bridge buttons by workbook kind, and when enabled sets up addin
        /// communication. Temp copies and logged-out sessions are skipped.
        /// </summary>
        private void Application_WorkbookActivateHandler(Workbook openedWorkbook)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }

            try
            {
                if (openedWorkbook.FullName.Contains(Path.Combine(Path.GetTempPath(), "lanvora")))
                {
                    _logger.Information($@"Temporary workbook detected. Skipping activation initialization for {openedWorkbook.FullName}.");
                    return;
                }

                // The message distinguishes a switch between two different workbooks from the
                // first activation or re-activation of the same one.
                if (_previousActiveWorkbook != null && _previousActiveWorkbook != openedWorkbook.Name)
                {
                    _logger.Information($@"Workbook switch: deactivating {_previousActiveWorkbook} and activating {openedWorkbook.Name}...");
                }
                else
                {
                    _logger.Information($@"Activating {openedWorkbook.Name}...");
                }

                _previousActiveWorkbook = openedWorkbook.Name;
                _activeWorkbookFullName = openedWorkbook.FullName;

                // Async void: it runs until its first await and then this handler continues, so
                // the button switching below does not wait for attribution.
                InitializeSourceFileAttribution();
                EnableRibbonButtonsIfLanvoraWorkbook();

                // Needs both the feature flag read after login and the user's saved connection
                // setting.
                if (_combinedAddinsIsEnabled && Properties.ToolkitAddin.Default.AddinsConnectionEnabled)
                {
                    SetUpAddinCommunication();
                }

                _logger.Information($@"{openedWorkbook.Name} has been successfully activated, active workbook name set to {_activeWorkbookFullName}");
            } catch (Exception ex)
            {
                // Handle any exceptions like when user opens unsupported workbooks by other addins (NLP, etc).
                _logger.Warning($@"Exception occured during the workbook activation: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Asks the web-socket manager whether the active workbook has been registered. It enables
        /// the three formula buttons only once the switch to this workbook is done, and it passes a
        /// workbook wrapper to InitializeAddinCommunication only when the server has not seen this
        /// workbook before. With no active workbook or no recorded full name it does nothing.
        /// </summary>
        private void SetUpAddinCommunication()
        {
            if (Globals.ThisAddIn.Application.ActiveWorkbook == null)
            {
                return;
            }

            if (_activeWorkbookFullName != null)
            {
                var fullName = _activeWorkbookFullName;
                Interop.Workbook workbook = null;
                (bool serverInitialized, bool workbookSwitched) = Globals.ThisAddIn.webSocketConnectionManager.IsAddinCommunicationInitializedForWorkbook(fullName);

                // When the formulas add-in is present, the buttons track workbookSwitched: false
                // disables them and shows the loading tip, and true clears the tip.
                if (Globals.ThisAddIn.webSocketConnectionManager.FunctionsAddinDetected)
                {
                    bool enabled = workbookSwitched;
                    insertFormulasButton.Enabled = enabled;
                    buildTableButton.Enabled = enabled;
                    refreshFormulasButton.Enabled = enabled;
                    insertFormulasButton.ScreenTip = enabled ? "" : FormulasLoadingScreenTip;
                    buildTableButton.ScreenTip = enabled ? "" : FormulasLoadingScreenTip;
                    refreshFormulasButton.ScreenTip = enabled ? "" : FormulasLoadingScreenTip;
                }

                if (!serverInitialized)
                {
                    // The workbook is new and has never gone through initialization
                    workbook = new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook);
                }

                // Called in every case; workbook stays null for an already initialized workbook,
                // so the manager only gets a wrapper for new ones.
                Globals.ThisAddIn.webSocketConnectionManager.InitializeAddinCommunication(fullName, Properties.ToolkitAddin.Default.AddinsConnectionEnabled, workbook);
            }
        }

        /// <summary>
        /// Swaps the refresh button image between the data-available and normal icons, then
        /// refreshes the ribbon so the change shows.
        /// </summary>
        private void NewDataAvailable(object sender, bool setNewDataAvailableIcon)
        {
            if (setNewDataAvailableIcon)
            {
                refreshFormulasButton.Image = Properties.Resources.RefreshFormulasDataAvailable;
            }
            else
            {
                refreshFormulasButton.Image = Properties.Resources.RefreshFormulas;
            }
            RefreshRibbonUI();
        }

        /// <summary>
        /// Rewires the three formula buttons depending on whether the formulas add-in is detected.
        /// When it is, and the active workbook's communication switch is done (Item2), each button
        /// gets its own action. When it is not, each button opens the add-in download page instead.
        /// Removing a handler before adding it keeps a single copy: calling with true twice still
        /// leaves one insertFormulasButton_Click on the button.
        /// </summary>
        private void EnableAddinButtons(object sender, bool addinDetected)
        {
            if (addinDetected)
            {
                var fullName = _activeWorkbookFullName;
                if (Globals.ThisAddIn.webSocketConnectionManager.IsAddinCommunicationInitializedForWorkbook(fullName).Item2)
                {
                    insertFormulasButton.Enabled = true;
                    insertFormulasButton.ScreenTip = "";
                    insertFormulasButton.Visible = true;
                    insertFormulasButton.Click -= installFormulasButton_Click;
                    insertFormulasButton.Click -= insertFormulasButton_Click;
                    insertFormulasButton.Click += insertFormulasButton_Click;
                    insertFormulasButton.Image = Properties.Resources.insert_function_64;

                    refreshFormulasButton.Enabled = true;
                    refreshFormulasButton.ScreenTip = "";
                    refreshFormulasButton.Visible = true;
                    refreshFormulasButton.Click -= installFormulasButton_Click;
                    refreshFormulasButton.Click -= refreshFormulasButton_Click;
                    refreshFormulasButton.Click += refreshFormulasButton_Click;
                    refreshFormulasButton.Image = Properties.Resources.RefreshFormulas;

                    buildTableButton.Enabled = true;
                    buildTableButton.ScreenTip = "";
                    buildTableButton.Visible = true;
                    buildTableButton.Click -= installFormulasButton_Click;
                    buildTableButton.Click -= buildTableButton_Click;
                    buildTableButton.Click += buildTableButton_Click;
                    buildTableButton.Image = Properties.Resources.build_table_64;
                }
            }
            else
            {
                insertFormulasButton.Click -= insertFormulasButton_Click;
                insertFormulasButton.Click += installFormulasButton_Click;
                insertFormulasButton.Enabled = true;
                insertFormulasButton.ScreenTip = "";
                insertFormulasButton.Image = Properties.Resources.ActivateFormulas;

                refreshFormulasButton.Click -= refreshFormulasButton_Click;
                refreshFormulasButton.Click += installFormulasButton_Click;
                refreshFormulasButton.Enabled = true;
                refreshFormulasButton.ScreenTip = "";
                refreshFormulasButton.Image = Properties.Resources.ActivateFormulas;

                buildTableButton.Click -= buildTableButton_Click;
                buildTableButton.Click += installFormulasButton_Click;
                buildTableButton.Enabled = true;
                buildTableButton.ScreenTip = "";
                buildTableButton.Image = Properties.Resources.ActivateFormulas;
            }
        }

        /// <summary>
        /// Async void check that shows a tray balloon when a newer model exists for the active
        /// workbook. It needs a login and the ActivationNotification flag; it loads an Aspose copy
        /// of the workbook off the UI thread, queries the latest metadata by CSIN, period order
        /// type and color scheme, and compares versions. Any failure is logged as a warning.
        /// </summary>
        private async void CheckModelUpdateAvailablity()
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }
            if ((await FeatureFlagClient.IsEnabled(FeatureKeys.ActivationNotification, _logger, _authenticationService.Jwt)).BoolValue)
            {
                try
                {
                    if (!(string.IsNullOrEmpty(_authenticationService.Jwt)) && _logger != null)
                    {
                        IWorkbook CurrentWorkbook = null;
                        (CurrentWorkbook, _) = await Task.Run(() => GetAsposeIWorkbookAndResultFilePathFromWorkbook(Globals.ThisAddIn.Application.ActiveWorkbook, _activeWorkbookFullName));

                        CustomUpdaterWorkbook workbook = new CustomUpdaterWorkbook(new LanvoraWorkbook(CurrentWorkbook));
                        WpModelMetadata latestModelMetadata = await new WpModelMetadataRepository(_authenticationService.Jwt, _logger)
                            .GetLatestModelMetadataAsync(workbook.Meta.Csin, workbook.PeriodOrderType, false, workbook.ModelColorScheme);
                        if (latestModelMetadata != null)
                        {
                            ModelVersion latestVersion = new ModelVersion(latestModelMetadata.Version);
                            // A newer Period or a newer Revision triggers the balloon; for
                            // example, current Period 5 Revision 2 against latest Period 5
                            // Revision 3 notifies.
                            if (latestVersion.Period > workbook.ModelVersion.Period ||
                                latestVersion.Revision > workbook.ModelVersion.Revision)
                            {
                                const string balloonTipTitle = "Updated Model is available!";
                                string balloonTipText = $"New Model with version {latestVersion} is available, current Model version is {workbook.ModelVersion}";

                                const string notifyText = "Lanvora - Update Notifications";
                                var toolTipIcon = ToolTipIcon.Info;
                                var contextMenu = new ContextMenu();
                                // Update runs UpdateHandler, which starts the online update for
                                // the active workbook; Cancel only hides the tray icon.
                                contextMenu.MenuItems.Add(new MenuItem("Update", UpdateHandler));
                                contextMenu.MenuItems.Add(new MenuItem("Cancel", CancelHandler));

                                var icon = Icon.FromHandle(Properties.Resources.Update_model_64x64.GetHicon());

                                NotifyUser(balloonTipTitle: balloonTipTitle,
                                    balloonTipText: balloonTipText,
                                    notifyText: notifyText,
                                    tooltipIcon: toolTipIcon,
                                    contextMenu: contextMenu,
                                    icon: icon);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warning("Notification Error!", ex);
                }
            }
        }

        /// <summary>
        /// Shows a tray balloon with the given texts. The icon is made visible before
        /// ShowBalloonTip because the balloon is shown through the tray icon, and the requested
        /// visibility is applied only afterwards. With iconVisible false, as in the restart notice,
        /// the icon is hidden right after the balloon is requested. The duration defaults to 10000
        /// ms and a null icon falls back to the update icon.
        /// </summary>
        private void NotifyUser(string balloonTipTitle,
            string balloonTipText,
            string notifyText, ToolTipIcon tooltipIcon,
            int notifyDuration = 10000,
            ContextMenu contextMenu = null,
            Icon icon = null,
            bool iconVisible = true)
        {
            notifyIcon.BalloonTipTitle = balloonTipTitle;
            notifyIcon.Text = notifyText;
            notifyIcon.Icon = icon ?? Icon.FromHandle(Properties.Resources.Update_model_64x64.GetHicon());
            notifyIcon.BalloonTipText = balloonTipText;
            notifyIcon.BalloonTipIcon = tooltipIcon;
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(notifyDuration);
            notifyIcon.ContextMenu = contextMenu;
            notifyIcon.Visible = iconVisible;
        }

        /// <summary>
        /// Before each save, removes duplicate worksheet-scoped names and strips the attribution
        /// highlighting; Application_WorkbookAfterSave puts the highlighting back, so the file is
        /// written without it. Errors are logged and the save goes on.
        /// </summary>
        private void Application_WorkbookBeforeSave(Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                if (!_authenticationService.UserIsLoggedIn)
                {
                    return;
                }
                DeleteDuplicateWsNames(Wb);
                _sourceFileAttributionManager.RemoveHighlighting();
            } catch (Exception ex)
            {
                _logger.Warning(ex, $@"Exception occured during workbook before save: {ex.Message}");
            }
        }

        /// <summary>
        /// Finds worksheet-scoped names to delete by mirroring the workbook in an empty Aspose
        /// workbook: the same sheet names, then every defined name with its RefersTo. NamesHelper
        /// chooses the names to delete from that mirror, and the matching Interop names are deleted
        /// by full identifier. A failure on any single sheet, name or delete is logged and the loop
        /// continues.
        /// </summary>
        private void DeleteDuplicateWsNames(Workbook wb)
        {
            IWorkbook aspWb = new Aspose.Workbook();

            foreach (Worksheet worksheet in GetWorksheets(wb))
            {
                // Skips a sheet name that is already present so that the mirror gets one sheet per
                // name.
                if (!aspWb.CheckWorksheetExists(worksheet.Name))
                {
                    try
                    {
                        aspWb.AddNewWorksheet(worksheet.Name);
                    } catch (Exception ex)
                    {
                        _logger.Warning(ex, $@"Delete Duplicate Names - Error while adding worksheets {worksheet.Name} : {ex.Message}");
                    }
                }
            }

            // A lazy iterator; each FirstOrDefault below enumerates wb.Names again, so names
            // deleted earlier in the loop are no longer seen.
            var wbNames = GetNames(wb);
            foreach (Name name in wbNames)
            {
                try
                {
                    aspWb.AddName(name.Name, name.RefersTo);
                } catch (Exception ex)
                {
                    _logger.Warning(ex, $@"Delete Duplicate Names - Error while adding names {name.Name} : {ex.Message}");
                }
            }

            foreach (IName asposeName in NamesHelper.GetWorksheetNamesToDelete(aspWb))
            {
                try
                {
                    // The Aspose full identifier is matched to the Interop Name.Name, so a name is
                    // deleted only when both sides spell it the same way.
                    wbNames.FirstOrDefault(n => n.Name == asposeName.NameIdentifier.FullIdentifier).Delete();
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, $@"Delete Duplicate Names - Error while deleting names : {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Exposes the COM Names collection as a typed sequence; every enumeration reads wb.Names
        /// again.
        /// </summary>
        private IEnumerable<Name> GetNames(Workbook wb)
        {
            foreach (Name name in wb.Names)
            {
                yield return name;
            }
        }

        /// <summary>
        /// Same as GetNames, for the worksheets only (chart sheets are not in wb.Worksheets).
        /// </summary>
        private IEnumerable<Worksheet> GetWorksheets(Workbook wb)
        {
            foreach (Worksheet worksheet in wb.Worksheets)
            {
                yield return worksheet;
            }
        }

        /// <summary>
        /// Restores the attribution highlighting removed in Application_WorkbookBeforeSave once the
        /// save has been written.
        /// </summary>
        private void Application_WorkbookAfterSave(Workbook Wb, bool success)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }
            try
            {
                _sourceFileAttributionManager.AddHighlighting();
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $@"Exception occured during workbook after save: {ex.Message}");
            }
        }

        /// <summary>
        /// Handler of the balloon's Update menu item; it runs the same online update as the ribbon
        /// button on whatever workbook is active at click time.
        /// </summary>
        private async void UpdateHandler(object sender, EventArgs args)
        {
            try
            {
                _logger.Information($@"Update initiated, current active workbook is {Globals.ThisAddIn.Application.ActiveWorkbook.FullName}");
                await RunOnlineUpdate();
            } catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Failed to run online update");
            }
        }

        private void CancelHandler(object sender, EventArgs args)
        {
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Initializes Search+Download after login. The find button is disabled with an
        /// initializing tip, and it is re-enabled only when the manager reports success. If
        /// Initialize returns but IsInitialized is false, the button stays disabled with the
        /// initializing tip. On an exception the button gets the failure tip, and an expired user
        /// is logged as a warning instead of an error.
        /// </summary>
        private async void InitializeSearchAndDownload(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();

                // Button errors here are swallowed so that initialization still runs.
                try
                {
                    findAModelButton.Enabled = false;
                    findAModelButton.ScreenTip = "Initializing Search+Download";
                }
                catch (Exception)
                {
                }

                await _searchAndDownloadManager.Initialize();

                if (_searchAndDownloadManager.IsInitialized())
                {
                    findAModelButton.Enabled = true;
                    findAModelButton.ScreenTip = "";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("User Expired"))
                {
                    _logger.Warning(ex.Demystify(), "Failed to initialize SearchAndDownloadManager because this user is expired");
                }
                else
                {
                    _logger.Error(ex.Demystify(), "Failed to initialize SearchAndDownloadManager");
                }

                findAModelButton.Enabled = false;
                findAModelButton.ScreenTip = "Initialization failed. If restarting Excel does not fix the issue, please contact Lanvora support.";
            }

        }
        /// <summary>
        /// The release name is ApplicationName, an '@', then _applicationVersion, and the user
        /// profile and environment go with it; failures are only logged.
        /// </summary>
        private void InitializeSentrySdk(object sender, EventArgs e)
        {
            try
            {

                SentrySdkManager.InitializeSentrySdk($"{ApplicationName}@{_applicationVersion}", _authenticationManager.UserProfile, Properties.Resources.Environment);
                _logger.Information("Initialized sentry SDK");
            }
            catch (Exception exc)
            {
                _logger?.Error(exc.Demystify(), "Failed to initialize Sentry SDK.");
            }
        }

        /// <summary>
        /// Builds the drop-in template tool for the signed-in user and loads template metadata,
        /// showing a loading supertip meanwhile. An authentication error forces a logout and login
        /// prompt; any other error disables the template menu.
        /// </summary>
        private async void InitializeDropInTemplateTool(object sender, EventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();

                _dropInTemplateToolMain = new DropInTemplateToolMain(new WpDropInTemplateFetcher(_authenticationManager.UserProfile.Jwt), _logger, _authenticationManager.UserProfile, true);
                // The text is read from the custom-template submenu and written back to the main
                // template menu once loading finishes.
                string originalSupertip = insertCustomTemplateSubMenu.SuperTip;
                insertTemplateMenu.SuperTip = "Lanvora: Loading drop-in template data...";
                await _dropInTemplateToolMain.LoadDropInTemplateMetadatas();
                insertTemplateMenu.SuperTip = originalSupertip;
                originalSupertip = null;
            }
            catch (AuthenticationErrorException aex)
            {
                StatusBarHelper.SafeUpdateStatusBar(aex.Message);
                await _authenticationManager.ForceLogoutAndPromptToLogin(true);
                _logger.Error(aex.Demystify(), "Failed to initialize the drop-in template tool.");
            }
            catch (Exception ex)
            {
                _logger?.Error(ex.Demystify(), "Failed to initalize the drop-in template tool.");
                RefreshTemplateInserterGroup(false);
            }
        }

        /// <summary>
        /// Starts source file attribution for the active workbook once the user is logged in and
        /// the provider is set. A workbook that the manager has not yet initialized gets the audit
        /// button disabled with a loading tip, then InitializeController runs on the thread pool.
        /// Once initialized, the manager decides whether the button is enabled; a disabled button
        /// shows the not-a-model tip. Errors are logged as warnings.
        /// </summary>
        private async void InitializeSourceFileAttribution()
        {
            try
            {
                if (_authenticationManager.LoggedIn && _sfaProviderIsSet && Globals.ThisAddIn.Application.ActiveWorkbook != null)
                {
                    // Initialize source file attribution.
                    // The SFAController will be responsible for checking if it's already been initialized
                    if (string.IsNullOrEmpty(_activeWorkbookFullName))
                    {
                        _activeWorkbookFullName = Globals.ThisAddIn.Application.ActiveWorkbook.FullName;
                    }
                    string workbookName = _activeWorkbookFullName;

                    bool workbookIsInitialized = _sourceFileAttributionManager.IsWorkbookInitialized(workbookName);
                    // The manager is told the active workbook before initialization so that it
                    // acts on this one.
                    _sourceFileAttributionManager.SetActiveWorkbookFullName(workbookName);

                    var mdsClient = new MDSClient(_authenticationService.Jwt);
                    if (!workbookIsInitialized)
                    {
                        _logger.Information("Workbook not initialized. Initializing for SFA...");
                        auditSourcesButton.Enabled = false;
                        auditSourcesButton.ScreenTip = AuditSourcesLoadingScreenTip;

                        Interop.Workbook workbook = null;
                        // Read before the lock so that this await is not held inside it.
                        var auditSourcesForTfEnabled = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableAuditSourcesForDravovoFormulas, _logger, _authenticationService.Jwt);
                        // It's necessary to lock preventing execution of parallel code, otherwise parallel processing multiple workbook events - this call - becomes a thing
                        // reason being is that each step involves asynchronous calls and because of this the main thread will pick other operations
                        _sfaInitSemaphore.Wait();
                        try
                        {
                            workbook = new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook);
                        }
                        finally
                        {
                            _sfaInitSemaphore.Release();
                        }
                        // Runs on a worker thread and returns whether initialization succeeded,
                        // which decides the button step below.
                        workbookIsInitialized = await Task.Run(() => _sourceFileAttributionManager.InitializeController(workbookName, GetToolkitAddInEmailClient("Audit Sources"), auditSourcesForTfEnabled.BoolValue, mdsClient, workbook));
                    }

                    if (workbookIsInitialized)
                    {
                        _logger.Information("Workbook initialized. Activating SFA button...");
                        // The manager decides whether the workbook qualifies for Audit Sources;
                        // that result drives both the enabled state and the tip.
                        bool enabled = _sourceFileAttributionManager.ActivateSFAButton();
                        auditSourcesButton.Enabled = enabled;
                        auditSourcesButton.ScreenTip = enabled ? "" : AuditSoucesNotLanvoraWorkbookScreenTip;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warning($"Source File Attribution initilization failed!: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Makes the updater and the data bridge mutually exclusive for the active workbook: a
        /// workbook that IsDravovoWorkbook accepts gets the updater, templates and period inserter,
        /// and any other workbook gets only the data bridge. With no active workbook it just logs
        /// and leaves the buttons as they are.
        /// </summary>
        private void EnableRibbonButtonsIfLanvoraWorkbook()
        {
            if (Globals.ThisAddIn.Application.ActiveWorkbook == null)
            {
                _logger.Information("No active workbook was detected. Cannot enable add-in tools.");
                return;
            }
            // Test to check if the active workbook is a Dravovo workbook
            if (IsDravovoWorkbook(new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook)))
            {
                // Disable the Data Bridge tool, enable Updater
                updateModelDataButton.Enabled = false;
                _logger.Information("Databridge tool has been disabled");

                fullModelUpdateButton.Enabled = true;
                _logger.Information("Updater tool has been enabled");

                updateModelDataButton.ScreenTip = DataBridgeDisabledScreenTip;
                fullModelUpdateButton.ScreenTip = "";
                RefreshTemplateInserterGroup(true, "");
                insertPeriodsButton.Enabled = true;
            }
            else
            {
                // Disable the Updater tool, enable Data Bridge
                updateModelDataButton.Enabled = !_dataBridgeUpdateIsRunning;
                _logger.Information("Databridge tool has been enabled");

                fullModelUpdateButton.ScreenTip = UpdaterDisabledScreenTip;
                fullModelUpdateButton.Enabled = false;
                _logger.Information("Updater tool has been disabled");
                RefreshTemplateInserterGroup(false, "Active Dravovo workbook is required for drop-in templates.");
                insertPeriodsButton.Enabled = false;
            }
        }

        /// <summary>
        /// Classifies a workbook in two steps: static metadata with the expected origin is enough;
        /// otherwise the LanvoraWorkbook constructor is tried and succeeds only for recognised
        /// workbooks. NotLanvoraWorkbookException and any other read error both give false, and
        /// only the log differs.
        /// </summary>
        private bool IsDravovoWorkbook(IWorkbook workbook)
        {
            try
            {
                var workbookStaticMetadata = new WorkbookStaticMetadata(workbook);
                if (workbookStaticMetadata.HasOriginDravovoMetadata())
                {
                    _logger.Information($"{workbook.Name} is a Dravovo workbook - metadata has Dravovo origin.");
                    return true;
                }

                // Constructing a LanvoraWorkbook throws if the workbook is not a Lanvora workbook.
                var lanvoraWorkbook = new LanvoraWorkbook(workbook);
                _logger.Information($"{workbook.Name} is a Dravovo workbook.");
                return true;
            }
            catch (NotLanvoraWorkbookException nex)
            {
                _logger.Information(nex, $"{workbook.Name} is NOT a Dravovo workbook. {nex.ExtraInfo}");
                return false;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, $"{workbook.Name} is NOT a Dravovo workbook - an error occurred when reading the custom xml.");
                return false;
            }
        }

        /// <summary>
        /// Starts the add-in update check without awaiting it, so the login handler returns at
        /// once.
        /// </summary>
        private void CheckForUpdatesAfterLogin(object sender, EventArgs e)
        {
            Globals.ThisAddIn.vstoUpdateManager.CheckAndDownloadAddinUpdates().ConfigureAwait(false);
        }

        /// <summary>
        /// Starts the web-socket server without awaiting it; detection of the formulas add-in is
        /// reported later through the manager.
        /// </summary>
        private void CheckForFunctionsAddin()
        {
            Globals.ThisAddIn.webSocketConnectionManager.SetUpWebSocketServer().ConfigureAwait(false);
        }

        private void ShareLoginInformation(object sender, EventArgs e)
        {
            Globals.ThisAddIn.webSocketConnectionManager.ShareLoginInformation().ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the authentication UI and the enabled state of the main buttons, then shows
        /// either the update button or the cancel button according to _updateIsRunning. Callers
        /// pass false while an update runs so that the buttons stay disabled. Errors are logged as
        /// warnings.
        /// </summary>
        public void RefreshRibbonUI(bool ribbonShouldBeEnabledAfterRefresh = true)
        {
            try
            {
                _authenticationManager.RefreshUI();
                EnableRibbonComponents(ribbonShouldBeEnabledAfterRefresh);
                fullModelUpdateButton.Visible = !_updateIsRunning;
                cancelFullModelUpdateButton.Visible = _updateIsRunning;
            }
            catch (Exception ex)
            {
                _logger?.Warning(ex.Demystify(), "Failed to refresh ribbon UI");
            }
        }

        /// <summary>
        /// With no arguments this disables the menu and clears the supertip. The screen tip is set
        /// to a fixed text for each state and the supertip to whatever the caller passes.
        /// </summary>
        private void RefreshTemplateInserterGroup(bool enable = false, string supertip = null)
        {
            try
            {
                insertTemplateMenu.Enabled = enable;
                insertTemplateMenu.ScreenTip = enable ? "Insert Drop-in Template" : "Error occurred. The drop-in template inserter has been disabled.";
                insertTemplateMenu.SuperTip = supertip;

                _logger.Information(enable ? "Drop-in template inserter has been enabled" : "Drop-in template inserter has been disabled");


            }
            catch (Exception ex)
            {
                _logger?.Error(ex.Demystify(), "Failed to disable template inserter group.");
            }
        }

        /// <summary>
        /// The level switch starts at Information; the logger writes to the chosen file under the
        /// add-in logging folder and to InMemoryLogs.
        /// </summary>
        private void InitializeLogger()
        {
            _logLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            string logFile = Path.Combine(WellKnownPaths.AddInLoggingFolderPath,
                IsInternalSetup ? InternalLogFile : ExternalLogFile);
            _logger = SerilogHelpers.CreateDefaultLogger(logFile, InMemoryLogs, _logLevelSwitch);
        }

        /// <summary>
        /// Warns once per update when the user edits the workbook being updated, because edits made
        /// during the run are not carried into the result. The workbook's full name is compared, so
        /// edits in other workbooks do not trigger the warning.
        /// </summary>
        private void Application_SheetChange(object Sh, Range Target)
        {
            if (_updateIsRunning && _warnEditingUserDuringUpdate &&
                    Target.Worksheet.Parent.FullName == _currentUpdatingWorkbookFullName)
            {
                // Cleared before the message box so that further edits during the same update do
                // not show it again.
                _warnEditingUserDuringUpdate = false;
                System.Windows.Forms.MessageBox.Show("You are currently editing the workbook during an update. " +
                    "Please note that the changes will not be carried over to the result workbook.",
                    "Model Edited During Update",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// In protected view the ribbon is refreshed with the buttons disabled, and the model tools
        /// and audit button are turned off; deactivation re-enables them through RefreshRibbonUI.
        /// </summary>
        private void Application_ProtectedViewWindowActivate(ProtectedViewWindow Pvw)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }
            try
            {
                this.RefreshRibbonUI(false);
                dravovoToolsGroup.Visible = false;
                auditSourcesButton.Enabled = false;
            }
            catch (Exception exc)
            {
                _logger?.Warning(exc.Demystify(), "Failed to refresh ribbon UI for a protected workbook.");
            }
        }

        /// <summary>
        /// Shows the data bridge group only when the EnableDataBridge flag is on for this user.
        /// </summary>
        private async void EnableDataBridgeAfterLogin(object sender, EventArgs e)
        {
            Flag enableDataBridgeFlag = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridge, _logger, _authenticationService.Jwt);
            dbGroup.Visible = enableDataBridgeFlag.BoolValue;
        }

        /// <summary>
        /// Configures where source attribution data comes from according to the flag, marks the
        /// provider as set, and then starts attribution for the active workbook, which
        /// InitializeSourceFileAttribution would otherwise skip.
        /// </summary>
        private async void SetUpSourceFileAttributionAfterLogin(object sender, EventArgs e)
        {
            Flag useSfaUrlFromMds = await FeatureFlagClient.IsEnabled(FeatureKeys.UseMdsSourceFileAttributionUrl, _logger, _authenticationService.Jwt);
            _sourceFileAttributionManager.SetSourceFileAttributionProvider(useSfaUrlFromMds.BoolValue, _authenticationService.Jwt);
            _sfaProviderIsSet = true;
            InitializeSourceFileAttribution();
        }

        /// <summary>
        /// The flag value is later passed to the updater options and the compatibility checks.
        /// </summary>
        private async void EnableCustomColumnsAfterLogin(object sender, EventArgs e)
        {
            Flag preserveCustomColumns = await FeatureFlagClient.IsEnabled(FeatureKeys.PreserveCustomColumns, _logger, _authenticationService.Jwt);
            _customColumnsSupportIsEnabled = preserveCustomColumns.BoolValue;
            _logger.Information(preserveCustomColumns.BoolValue ? "Custom columns support has been enabled" : "Custom columns support has been disabled");
        }

        /// <summary>
        /// Applies the combined-addins flag: the formulas group and the connect checkbox are shown
        /// only when it is on. When the user's saved connection setting is also on, it starts the
        /// web-socket server, shows the three buttons and sets up communication for the active
        /// workbook; otherwise the buttons are hidden.
        /// </summary>
        private async void EnableCombinedAddinsAfterLogin(object sender, EventArgs e)
        {
            Flag enableCombinedAddinsFlag = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableAddinCommunication, _logger, _authenticationService.Jwt);
            _combinedAddinsIsEnabled = enableCombinedAddinsFlag.BoolValue;

            dravovoFormulasGroup.Visible = _combinedAddinsIsEnabled;
            AddinsConnected.Visible = _combinedAddinsIsEnabled;

            if (_combinedAddinsIsEnabled)
            {
                AddinsConnected.Checked = Properties.ToolkitAddin.Default.AddinsConnectionEnabled;
                if (Properties.ToolkitAddin.Default.AddinsConnectionEnabled)
                {
                    CheckForFunctionsAddin();
                    buildTableButton.Visible = true;
                    insertFormulasButton.Visible = true;
                    refreshFormulasButton.Visible = true;
                    SetUpAddinCommunication();
                    _logger.Information("Combined addins has been enabled");
                }
                else
                {
                    buildTableButton.Visible = false;
                    insertFormulasButton.Visible = false;
                    refreshFormulasButton.Visible = false;
                }

            }

        }
        /// <summary>
        /// Context-menu action; the button's Parameter carries the value identifier that the
        /// manager resolves to a URL.
        /// </summary>
        private void SourceFileAttributionReferenceButton_click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            _sourceFileAttributionManager.OpenValueUrlInBrowser(ctrl.Parameter);
        }

        /// <summary>
        /// Same Parameter mechanism as above, but the manager copies a citation instead of opening
        /// a browser.
        /// </summary>
        private void CopyReferenceToClipboardButton_click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {

            _sourceFileAttributionManager.CopyCitationToClipboard(ctrl.Parameter);
        }

        /// <summary>
        /// Rebuilds the attribution context-menu entry on every right-click so that it refers to
        /// the clicked cells; it needs a login and a recorded active workbook. Cancel is not set,
        /// so Excel's own menu still opens.
        /// </summary>
        public void Application_SheetBeforeRightClick(object obj, Range target, ref bool cancel)
        {
            if (!_authenticationService.UserIsLoggedIn)
            {
                return;
            }

            if (!string.IsNullOrEmpty(_activeWorkbookFullName))
            {
                // Removing the previous entry first keeps a single attribution entry in the Cell
                // menu.
                ResetCellMenu();
                rightClickedCell = target.Cells;
                AddReviewDataSourceMenu();
            }
        }

        /// <summary>
        /// Logout undoes SetUpSourceFileAttributionAfterLogin: further initialization is blocked
        /// and open attribution windows are closed.
        /// </summary>
        private void DisableSourceFileAttributionAfterLogout(object sender, EventArgs e)
        {
            _sfaProviderIsSet = false;
            _sourceFileAttributionManager.CloseAllWindows();
        }

        public Microsoft.Office.Core.CommandBar GetCellContextMenu()
        {
            return Globals.ThisAddIn.Application.CommandBars["Cell"];
        }

        /// <summary>
        /// FindControl looks up the tagged entry anywhere in the Cell menu; when none exists it
        /// returns null and nothing is deleted.
        /// </summary>
        public void ResetCellMenu()
        {
            var p = this.GetCellContextMenu().FindControl(Type.Missing, Type.Missing, SFAMenuTag, Type.Missing, Type.Missing);
            if (p != null) p.Delete(Type.Missing);
        }

        private void Application_ProtectedViewWindowDeactivate(ProtectedViewWindow Pvw)
        {
            this.RefreshRibbonUI();
        }

        /// <summary>
        /// Runs one full-model update. It rejects a second concurrent run, marks the update as
        /// started, and loads an Aspose copy of the workbook captured at start. It then runs
        /// compatibility checks and asks the user to accept the range and chart warnings. Next it
        /// runs the updater while a status-bar spinner turns, maps the result to a status text, and
        /// resets the flags in finally. The offline path passes both file paths; the online path
        /// passes none.
        /// </summary>
        private async Task RunUpdaterAsync(UpdaterGraphicalWrapper graphicalWrapper,
            string newWorkbookPath = null, string originalWorkbookPath = null)
        {
            if (_updateIsRunning)
            {
                _logger.Error("Attempted to start an update but an update was already in progress");
                MessageBox.Show("Attempted to start an update but an update was already in progress",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The workbook is captured here, so later events compare against the workbook that was
            // active when the update began.
            SetUpdatingFlagsAtUpdateStart();
            StatusBarHelper.SafeUpdateStatusBar("Starting Dravovo update...");
            _logger.Information($@"Starting update with active workbook {_activeWorkbookFullName}");
            _cancellationTokenSource = new CancellationTokenSource();
            IWorkbook activeWorkbook = null;
            string resultFilePath = null;

            try
            {
                (activeWorkbook, resultFilePath) = await Task.Run(() => GetAsposeIWorkbookAndResultFilePathFromWorkbook(_currentUpdatingWorkbook, _currentUpdatingWorkbookFullName));
                if (activeWorkbook != null)
                {
                    _logger.Information($@"Loaded active workbook {activeWorkbook.FullName}");
                    // The loader mapped the sheets to custom names; they are turned back into
                    // original names before the checks and the updater see them.
                    WorksheetNameMapper.ChangeToOriginalWorksheetNames(activeWorkbook);

                    List<CompatibilityCheckResult> compatibilityCheckResults = await Task.Run(() => RunCompatibilityChecks(activeWorkbook));
                    // Throws RequiredNamesMissingException when a required names check fails,
                    // which lands in the catch below.
                    HandleTcc(compatibilityCheckResults);
                    // Both warnings must return true to go on; with && the chart warning is only
                    // shown after the range warning was accepted or not needed.
                    if (!(WarnUserForWorkBeyondCustomizableRange(activeWorkbook)
                        && WarnUserForIncompatibleCharts(activeWorkbook)))
                    {
                        StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateCancelled);
                        SetUpdatingFlagsAtUpdateEnd();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // After this catch the method continues into the next try: with a loaded workbook,
                // ThrowIfCancellationRequested raises OperationCanceledException and the status
                // becomes Cancelled; with no workbook it returns through finally.
                _cancellationTokenSource.Cancel();
                string wbName = null;

                if (activeWorkbook != null)
                {
                    wbName = _currentUpdatingWorkbookFullName;
                }
                _logger.Error(ex.Demystify(), "Unhandled Exception Thrown from TCC");
                await graphicalWrapper.HandleToolkitException(ex, wbName, null, null, _authenticationManager.UserProfile.IsStaff.Value);
                StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateFailed);
                _logger.Error(ex.Demystify(), "Update failed");

                SetUpdatingFlagsAtUpdateEnd();
            }

            try
            {
                Task<UpdaterGraphicalWrapperResult> updateTask;
                // A null workbook means loading was cancelled or failed, and the method returns,
                // still running the finally block.
                if (activeWorkbook != null)
                {
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    updateTask = graphicalWrapper.RunHandledUpdaterAsync(
                        new CustomUpdaterWorkbook(new LanvoraWorkbook(activeWorkbook)),
                        newWorkbookPath,
                        originalWorkbookPath,
                        resultFilePath,
                        cancellationToken: _cancellationTokenSource.Token);
                }
                else
                {
                    return;
                }

                // The spinner stops on cancellation or its own timeout, so the token is cancelled
                // right after the updater finishes to end it before the status text is written.
                Task spinnerTask = StatusBarHelper.RunProgressSpinnerUntilCancellationOrTimeout("Loading Custom Workbook",
                    _cancellationTokenSource.Token);
                UpdaterGraphicalWrapperResult updateStatus = await updateTask;
                _cancellationTokenSource.Cancel();
                await spinnerTask;

                switch (updateStatus)
                {
                    case UpdaterGraphicalWrapperResult.Success:
                        StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateFinished);
                        await WpfWindowHelper.ShowTransientUpdateFinishedPopup(_logger);
                        break;
                    case UpdaterGraphicalWrapperResult.Cancelled:
                        StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateCancelled);
                        break;
                    case UpdaterGraphicalWrapperResult.Failed:
                        StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateFailed);
                        _logger.Warning("Update failed");
                        break;
                    default:
                        _logger.Error($@"Unknown enum value: {updateStatus}");
                        break;
                }
            }
            catch (AuthenticationErrorException authException)
            {
                // An auth failure cancels the spinner, shows the message, and forces a new login
                // outside the initial start-up mode.
                _cancellationTokenSource.Cancel();
                StatusBarHelper.SafeUpdateStatusBar(authException.Message);
                await _authenticationManager.ForceLogoutAndPromptToLogin(isInitialize: false);
                _logger.Error(authException.Demystify(), "Update failed");
            }
            catch (OperationCanceledException cancelEx)
            {
                StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateCancelled);
                _logger.Error(cancelEx.Demystify(), "Update Cancelled");
            }
            catch (FileDownloadErrorException downloadEx)
            {
                string wbName = null;

                if (activeWorkbook != null)
                {
                    wbName = _activeWorkbookFullName;
                }
                await graphicalWrapper.HandleToolkitException(downloadEx, wbName, null, null, _authenticationManager.UserProfile.IsStaff.Value);

                StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateFailed);
                // Logs the download response's error message, success flag, URI and status
                // description to help with failed downloads.
                var downloadEx_Response = string.Format("Update Failed\nErrorMessage: {0}\nIsSuccessful: {1}\nResponseUri: {2}\nStatusDescription: {3}\n", downloadEx.Response.ErrorMessage, downloadEx.Response.IsSuccessful, downloadEx.Response.ResponseUri.AbsoluteUri, downloadEx.Response.StatusDescription);
                _logger.Error(downloadEx.Demystify(), $@"{downloadEx_Response}");
            }
            catch (Exception ex)
            {
                string wbName = null;

                if (activeWorkbook != null)
                {
                    wbName = _activeWorkbookFullName;
                }
                await graphicalWrapper.HandleToolkitException(ex, wbName, null, null, _authenticationManager.UserProfile.IsStaff.Value);
                StatusBarHelper.SafeUpdateStatusBar(StatusBarUpdateFailed);
                _logger.Error(ex.Demystify(), "Update failed");
            }
            finally
            {
                // Cancels once if no earlier step did, so the spinner and anything else holding
                // the token stop, then resets the flags and refreshes the ribbon.
                if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource.Cancel();
                }
                SetUpdatingFlagsAtUpdateEnd();
            }

            // The final status stays for 10000 ms before it is cleared; the early return paths
            // skip this.
            await Task.Delay(10000);
            StatusBarHelper.SafeClearLanvoraStatus();
        }

        /// <summary>
        /// Only the required names check is turned into an exception here; other failed checks are
        /// left to their own handlers.
        /// </summary>
        private void HandleTcc(List<CompatibilityCheckResult> compatibilityCheckResults)
        {
            foreach (CompatibilityCheckResult compatibilityCheckResult in compatibilityCheckResults)
            {
                // Compatibility checks with non updater related failures are handled in the compatibility check rules / handlers
                if (compatibilityCheckResult.CheckName.Equals("Update Required Names Value") && !compatibilityCheckResult.CheckPassed)
                {
                    throw new RequiredNamesMissingException("Error: This workbook is missing required named ranges that the Updater requires to update your workbook.",
                        "Solution: Support can help you complete the update. Please send your model for assistance.",
                        compatibilityCheckResult.CheckResultDescription);
                }
            }
        }

        /// <summary>
        /// Sets the enabled state of the update, settings, highlight and sign-in buttons together.
        /// The data bridge button is hidden for the proxy company; with no profile the comparison
        /// is false, so it stays visible.
        /// </summary>
        internal void EnableRibbonComponents(bool enabled)
        {
            try
            {
                bool isLannoNixModelProxy = _authenticationManager.UserProfile?.CompanyName == LannoNixProxyCompanyName;
                updateModelDataButton.Visible = !isLannoNixModelProxy;
                fullModelUpdateButton.Enabled = enabled;
                fullModelUpdateSettingsButton.Enabled = enabled;
                removeHighlightsButton.Enabled = enabled;
                signInOutButton.Enabled = enabled;
            }
            catch (Exception ex)
            {
                _logger?.Warning(ex.Demystify(), $@"Failed to set ribbon components enabled to {enabled}");
            }
        }

        /// <summary>
        /// Builds a new updater wrapper for each run, with the current options and user profile and
        /// the active workbook name; updater status messages are sent to the status bar progress
        /// text.
        /// </summary>
        private UpdaterGraphicalWrapper GetUpdaterGraphicalWrapper()
        {
            StatusEventHandler updaterStatus = new StatusEventHandler();
            updaterStatus.UpdateStatusEvent += (_, message) => StatusBarHelper.ProgressMessage = message;
            UpdaterGraphicalWrapper updaterWrapper = new UpdaterGraphicalWrapper(_uiService,
                CreateUpdaterOptions(), _authenticationManager.UserProfile, _activeWorkbookFullName,
                _logger, InMemoryLogs, _applicationVersion, true, ApplicationType.DravovoToolkitAddIn,
                updaterStatus);

            return updaterWrapper;

        }

        private void SignInSignOutButton_Click(object sender, RibbonControlEventArgs e)
        {
            ThreadHelper.SetUpAsyncAwaitForVSTO();

            _authenticationManager.SignInSignOutButton_Click();
        }

        /// <summary>
        /// Switches to the cancel button right away, before the unsaved prompt and the update, and
        /// refreshes the ribbon after the update to restore the buttons.
        /// </summary>
        private async void UpdaterButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                fullModelUpdateButton.Visible = false;
                cancelFullModelUpdateButton.Visible = true;
                await RunOnlineUpdate();
                RefreshRibbonUI();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Failed to run updater");
            }
        }

        /// <summary>
        /// Nothing runs if the user declines the save prompt; otherwise the main buttons are
        /// disabled before the update starts.
        /// </summary>
        private async Task RunOnlineUpdate()
        {
            if (UnsavedWorkbookPrompt(UnsavedWorkbookUpdateWarning))
            {
                EnableRibbonComponents(false);
                await RunUpdaterAsync(GetUpdaterGraphicalWrapper());
            }
        }

        /// <summary>
        /// Sets the running flag and refreshes the ribbon with the buttons disabled; it assumes
        /// that Excel has an active workbook.
        /// </summary>
        private void SetUpdatingFlagsAtUpdateStart()
        {
            _updateIsRunning = true;
            _currentUpdatingWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            _currentUpdatingWorkbookFullName = _currentUpdatingWorkbook.FullName;
            _logger.Information($@"Current updating workbook set to {_currentUpdatingWorkbookFullName}, active workbook name is {_currentUpdatingWorkbookFullName}");
            _warnEditingUserDuringUpdate = true;
            RefreshRibbonUI(false);
        }

        /// <summary>
        /// Clears everything set at start and refreshes the ribbon with the buttons enabled.
        /// </summary>
        private void SetUpdatingFlagsAtUpdateEnd()
        {
            _updateIsRunning = false;
            _currentUpdatingWorkbookFullName = null;
            _currentUpdatingWorkbook = null;
            _warnEditingUserDuringUpdate = false;
            RefreshRibbonUI();
        }

        private async void OfflineUpdateButton_Click(object sender, RibbonControlEventArgs e)
        {
            ThreadHelper.SetUpAsyncAwaitForVSTO();
            try
            {
                await RunOfflineUpdate();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Offline update failed");
            }
        }

        private void CancelUpdateButton_Click(object sender, RibbonControlEventArgs e)
        {
            // Cancelling the shared source reaches both the running updater and the spinner.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Offline updates ask the UI service for two file paths and run only when both are chosen;
        /// the first goes in as the new workbook path and the second as the original one.
        /// </summary>
        private async Task RunOfflineUpdate()
        {
            if (UnsavedWorkbookPrompt(UnsavedWorkbookUpdateWarning))
            {
                (string tccFilePath, string wccFilePath) = await _uiService.GetOfflineUpdateFilePaths();
                if (tccFilePath != null && wccFilePath != null)
                {
                    await RunUpdaterAsync(GetUpdaterGraphicalWrapper(), tccFilePath, wccFilePath);
                }
            }
        }

        /// <summary>
        /// Builds the updater options from the saved user settings, and as a side effect sets the
        /// global cell-comment switch. Merge conflicts always use the user's change. A tab chooser
        /// sheet is added only for staff with an .xlsm workbook: Model.xlsm as staff gives true,
        /// and Model.xlsx or a non-staff user gives false.
        /// </summary>
        private UpdaterOptions CreateUpdaterOptions()
        {
            CellCommentSetting.SetDisabled(Properties.ToolkitAddin.Default.DisableComments);
            MergeConflictChoice mergeConflictChoice = MergeConflictChoice.UseMyChange;

            //Check if this is a Lanvora workbook - add tab chooser check if needed
            bool addTabChooserSheet = _activeWorkbookFullName.EndsWith("xlsm")
                                      && _authenticationManager.UserProfile.IsStaff.GetValueOrDefault();

            return new UpdaterOptions(Properties.ToolkitAddin.Default.PreserveDrivers, addTabChooserSheet,
                Properties.ToolkitAddin.Default.CreateVarianceReportWorkbook, Properties.ToolkitAddin.Default.CreateVarianceReportTab,
                mergeConflictChoice, false, new MergeConflictForm(null, false),
                Properties.ToolkitAddin.Default.PreserveRowPositioning, _customColumnsSupportIsEnabled,
                Properties.ToolkitAddin.Default.PreserveRowGroupings);
        }

        /// <summary>
        /// Carries saved settings over from a previous add-in version once, then clears the flag
        /// and saves so that the upgrade is not repeated.
        /// </summary>
        private void ImportUserSettings()
        {
            if (Properties.ToolkitAddin.Default.UpgradeRequired)
            {
                Properties.ToolkitAddin.Default.Upgrade();
                Properties.ToolkitAddin.Default.UpgradeRequired = false;
                Properties.ToolkitAddin.Default.Save();
            }
        }

        private void HelpCenterButton_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start(HelpCenterUrl);
        }

        /// <summary>
        /// Opens the contact form at once and brings it to the front by toggling TopMost, then
        /// fills in the formulas add-in support info when the asynchronous request returns; a null
        /// reply leaves the field null.
        /// </summary>
        private async void ContactSupportButton_Click(object sender, RibbonControlEventArgs e)
        {
            EmailClient emailClient = GetToolkitAddInEmailClient();

            var contactForm = new ContactForm(emailClient, _activeWorkbookFullName, _logger);
            contactForm.Show();
            contactForm.TopMost = true;
            contactForm.BringToFront();
            contactForm.TopMost = false;
            var addinMessage = await RequestAddinSupportInfo();
            contactForm.FunctionsInfo = addinMessage?.MessageContent.FunctionsSupportInfo;
        }

        /// <summary>
        /// Returns null when the formulas add-in is not detected, when the request is refused or
        /// when the exchange throws; errors are only logged at information level.
        /// </summary>
        private async Task<Message> RequestAddinSupportInfo()
        {
            Message addinMessage = null;

            if (Globals.ThisAddIn.webSocketConnectionManager.FunctionsAddinDetected)
            {
                try
                {
                    if (await Globals.ThisAddIn.webSocketConnectionManager.RequestSupportInfoFromFunctionsAddin())
                    {
                        addinMessage = await Globals.ThisAddIn.webSocketConnectionManager.WaitForAddinSupportData();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Information($"Error while getting Request Support Info: {ex.Message}", ex);
                }
            }

            return addinMessage;
        }

        /// <summary>
        /// Shows name, company in brackets when present, email, toolkit version and updater
        /// version; nothing happens when logged out.
        /// </summary>
        private void UserNameButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (_authenticationManager.LoggedIn)
            {
                UserProfile userProfile = _authenticationManager.UserProfile;
                string customerInfo = string.IsNullOrEmpty(userProfile.CompanyName) ? "" : "(" + userProfile.CompanyName + ")";
                var userName = $"{userProfile.FirstName} {userProfile.LastName} {customerInfo}" +
                               $"{Environment.NewLine}{Environment.NewLine}{userProfile.Email}" +
                               $"{Environment.NewLine}{Environment.NewLine}Toolkit Version: {_applicationVersion}" +
                               $"{Environment.NewLine}{Environment.NewLine}" +
                               $"Updater Version: {Updater.UpdaterVersionHelper.Version}" +
                               $"{Environment.NewLine}";
                System.Windows.Forms.MessageBox.Show(userName, "Logged in as:");
            }
        }

        private void NewVersionAvailableButton_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.vstoUpdateManager.StartUpdate();
        }

        private void OpenLogsFolderButton_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start(WellKnownPaths.AddInLoggingFolderPath);
        }


        /// <summary>
        /// Runs the compatibility checks on the Aspose workbook for this user, taking the custom
        /// columns switch into account.
        /// </summary>
        private List<CompatibilityCheckResult> RunCompatibilityChecks(IWorkbook workbook)
        {
            var compatibilityCheckRunner = new CompatibilityCheckRunner(workbook, _authenticationManager.UserProfile,
                _logger, _customColumnsSupportIsEnabled);
            var checkResults = compatibilityCheckRunner.RunChecks();
            return checkResults;
        }

        /// <summary>
        /// Rebuilds the dynamic template menu each time it opens. For a workbook that is not a
        /// model, the menu is disabled and emptied. Otherwise the submenu goes first, and each
        /// template becomes a button: built-in ones on the main menu and custom ones in the
        /// submenu. Staff get one button per custom template name, and other users get every entry;
        /// for example, two custom entries named alike give staff one button and other users two.
        /// The cursor is reset in finally.
        /// </summary>
        private void TemplateInserterGroup_ItemsLoading(object sender, RibbonControlEventArgs e)
        {
            try
            {
                _logger.Verbose("Template Inserter: Items Loading");
                // Diagnostic logging of the Excel version, the workbook and the interop assembly;
                // its failure does not stop the menu from loading.
                try
                {
                    _logger.Information($@"Application version is {Globals.ThisAddIn?.Application?.Version}");
                    _logger.Information($@"Active workbook is {Globals.ThisAddIn?.Application?.ActiveWorkbook?.FullName}");
                    var assm = System.Reflection.Assembly.GetAssembly(typeof(Interop.Workbook));
                    _logger.Information($@"Using {assm?.FullName}");

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $@"Exception occured during generating Application Information logs");
                }

                // Don't show the menu in other workbooks
                if (Globals.ThisAddIn?.Application?.ActiveWorkbook == null || !IsDravovoWorkbook(new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook)))
                {
                    RefreshTemplateInserterGroup(false, "Active Dravovo workbook is required for drop-in templates.");
                    insertTemplateMenu.Items.Clear();
                    insertCustomTemplateSubMenu.Items.Clear();
                    return;
                }

                _uiService.SetCursor(Cursor.Wait);
                insertTemplateMenu.Items.Clear();
                insertCustomTemplateSubMenu.Items.Clear();

                // Clearing the main menu also removed the submenu, so it is added back as the
                // first item.
                insertTemplateMenu.Items.Add(insertCustomTemplateSubMenu);
                HashSet<string> visitedCustomButtonsNames = new HashSet<string>();

                List<RibbonButtonProperty> buttonProperties = _dropInTemplateToolMain.GetRibbonButtonProperties(new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook));
                bool isStaff = _authenticationManager.UserProfile.IsStaff.GetValueOrDefault();

                foreach (RibbonButtonProperty buttonProperty in buttonProperties)
                {
                    if (buttonProperty.Metadata.IsCustom)
                    {
                        string templateName = buttonProperty.Metadata.Name;
                        if (!visitedCustomButtonsNames.Contains(templateName) & isStaff)
                        {
                            insertCustomTemplateSubMenu.Items.Add(CreateDropInTemplateInserterButton(buttonProperty));

                            visitedCustomButtonsNames.Add(templateName);
                        }
                        else if (!isStaff)
                        {
                            insertCustomTemplateSubMenu.Items.Add(CreateDropInTemplateInserterButton(buttonProperty));
                        }
                    }
                    else
                    {
                        insertTemplateMenu.Items.Add(CreateDropInTemplateInserterButton(buttonProperty));
                    }

                }
            }
            catch (NotLanvoraWorkbookException)
            {
                _logger.Information("Error occured while loading drop-in templates. No active Dravovo workbook detected.");
                RefreshTemplateInserterGroup(false, "Active Dravovo workbook is required for drop-in templates.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Error occured while loading buttons in the drop-in template inserter dropdown.");
                RefreshTemplateInserterGroup(false);
            }
            finally
            {
                _uiService.SetCursor(Cursor.Default);
            }
        }

        /// <summary>
        /// Builds one template button carrying its metadata in Tag for InsertTemplate_Click.
        /// Ampersands are doubled because a single one is read as an access key marker, so a name
        /// like R&amp;D shows literally. The screen tip holds the disabled reason.
        /// </summary>
        private RibbonButton CreateDropInTemplateInserterButton(RibbonButtonProperty ribbonButtonProperty)
        {
            RibbonButton button = Factory.CreateRibbonButton();
            (DropInTemplateMetadata metadata, bool enabled, string disabledReason) = ribbonButtonProperty;
            button.Label = metadata.Name.Replace("&", "&&");
            button.Tag = metadata;
            button.Click += new RibbonControlEventHandler(InsertTemplate_Click);
            button.Enabled = enabled;
            button.ScreenTip = disabledReason;
            return button;
        }

        /// <summary>
        /// Inserts a chosen drop-in template after a yes/no confirmation, showing a topmost
        /// progress window. On success it reports and returns. On failure it offers to email
        /// support with the workbook's model metadata and the insertion exception. The window is
        /// closed and the status cleared in finally, and every exception is logged.
        /// </summary>
        private async void InsertTemplate_Click(object sender, RibbonControlEventArgs e)
        {
            CommonWpfControls.DropInTemplateInserterWindow window = null;
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                var ribbonButton = (RibbonButton)sender;
                var metadata = (DropInTemplateMetadata)ribbonButton.Tag;

                DialogResult continueResult = MessageBox.Show(
                    $@"You are about to insert a {metadata.Name} template into this workbook. Do you wish to proceed?",
                    @"Confirm Drop-in Template Insertion", MessageBoxButtons.YesNo, MessageBoxIcon.Question
                );

                if (continueResult != DialogResult.Yes)
                {
                    return;
                }

                StatusBarHelper.SafeUpdateStatusBar(StatusBarInsertingDropInTemplate);

                window = new CommonWpfControls.DropInTemplateInserterWindow
                {
                    Topmost = true
                };

                // The window starts at the bottom-right corner of the active Excel window, that is
                // left plus width and top plus height.
                double posX = Globals.ThisAddIn.Application.ActiveWindow.Left + Globals.ThisAddIn.Application.ActiveWindow.Width;
                double posY = Globals.ThisAddIn.Application.ActiveWindow.Top + Globals.ThisAddIn.Application.ActiveWindow.Height;

                window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                window.Left = posX;
                window.Top = posY;
                window.Show();

                // The flag decides whether the tool inserts all template sheets in one step.
                Flag allSheetInsertionFlag = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableInsertAllSheetsInDropinTemplatesAtOnce, _logger, _authenticationService.Jwt);

                var workbook = new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook);

                DropInTemplateInsertionResult result = await _dropInTemplateToolMain.InsertDropInTemplate(
                    workbook, metadata, allSheetInsertionFlag.BoolValue
                );

                if (result.Success)
                {
                    await _uiService.ShowModalDialogAsync("Drop-in Template Added Successfully",
                        $"{metadata.Name} template was added to the workbook sucessfully.",
                        DialogIcon.Info);
                    return;
                }

                YesNoDialogResult supportReplyResult = await _uiService.ShowYesNoModalDialogAsync("Drop-in Template Inserter Error",
                    $@"We were unable to add the drop-in template to the workbook. " +
                    $@"The Lanvora Support team can help you add drop-in templates. " +
                    $@"Would you like to request assistance?",
                        DialogIcon.Question);

                if (supportReplyResult != YesNoDialogResult.Yes)
                {
                    return;
                }

                // Send email to support saying the user needs help inserting drop-in templates
                EmailClient emailClient = GetToolkitAddInEmailClient("Template Inserter");

                var lanvoraWorkbook = new LanvoraWorkbook(workbook);

                var emailBodyStringBuilder = new StringBuilder();
                emailBodyStringBuilder.AppendLine($@"Model Name: {lanvoraWorkbook.Meta.CompanyName}");
                emailBodyStringBuilder.AppendLine($@"Drop-In Template Name: {metadata.Name}");
                emailBodyStringBuilder.AppendLine($@"Model CSIN: {lanvoraWorkbook.Meta.Csin}");
                emailBodyStringBuilder.AppendLine($@"Model Version: {lanvoraWorkbook.Meta.ModelVersion}");
                emailBodyStringBuilder.AppendLine($@"MRQ Period: {lanvoraWorkbook.Meta.MrqPeriod}");
                emailBodyStringBuilder.AppendLine(@"Model Period order type: " + lanvoraWorkbook.PeriodOrderType());

                string activeWorkbookFullName = workbook.FullName;

                await emailClient.TrySendSupportEmail(
                    emailBodyStringBuilder.ToString(), result.Exception,
                    $"User requested assistance with drop-in template inserter issue.",
                    true, activeWorkbookFullName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Unhandled exception thrown from the drop-in template inserter.");
            }
            finally
            {
                if (window != null && !window.IsClosed)
                {
                    window.Close();
                }
                StatusBarHelper.SafeClearLanvoraStatus();
            }
        }

        /// <summary>
        /// Returns true when the active workbook is already saved or gets saved now, and false when
        /// the user cancels. If Save throws, the user is asked to pick a folder and the workbook is
        /// saved there instead; the result of that attempt is returned.
        /// </summary>
        private bool UnsavedWorkbookPrompt(string text)
        {
            if (Globals.ThisAddIn.Application.ActiveWorkbook.Saved)
            {
                return true;
            }

            if (System.Windows.Forms.MessageBox.Show(text,
                    "Workbook Not Saved", System.Windows.Forms.MessageBoxButtons.OKCancel,
                    System.Windows.Forms.MessageBoxIcon.Question) != DialogResult.OK)
            {
                return false;
            }

            // Try to save the workbook
            try
            {
                Globals.ThisAddIn.Application.ActiveWorkbook.Save();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Could not save the active workbook successfully.");
                return SaveToNewDirectory();
            }
        }

        /// <summary>
        /// Asks for a folder and saves the active workbook under a fixed subfolder there with its
        /// current name; for example, a chosen C:\Models gives
        /// C:\Models\&lt;subfolder&gt;\Book.xlsx. It returns false when the picker is cancelled or
        /// SaveAs fails, and a failure also shows a message.
        /// </summary>
        private bool SaveToNewDirectory()
        {
            // Prompt the user to a location to store the result
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
            {
                Description = "Could not save the current active workbook correctly. Please select a location for the result file.",
            };

            DialogResult pickFolderResult = DialogResult.Cancel;

            // Send runs the dialog synchronously on the UI thread, so the result is in place
            // before the check below, even when the caller is on a worker thread.
            Globals.ThisAddIn.UIThreadSyncContext.Send(_ => pickFolderResult = folderBrowserDialog.ShowDialog(), null);

            if (pickFolderResult != DialogResult.OK)
            {
                return false;
            }

            try
            {
                // Move the file to a user-accessible directory.
                string parentFolder = Path.Combine(folderBrowserDialog.SelectedPath, "lanvora");
                Directory.CreateDirectory(parentFolder);

                string saveFileDestination = Path.Combine(parentFolder, Globals.ThisAddIn.Application.ActiveWorkbook.Name);

                Globals.ThisAddIn.Application.ActiveWorkbook.SaveAs(saveFileDestination,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Could not save the workbook successfully in new location.");
                MessageBox.Show("Could not save the current active workbook correctly.", "Workbook Saving Failed");
            }
            return false;
        }

        private (IWorkbook, string) GetAsposeIWorkbookAndResultFilePathFromWorkbook(Workbook currentWorkbook, string currentWorkbookFullName)
        {
            IWorkbook wb;
            string resultFilePath = "";

            // This means the file is located on OneDrive, this scenario we must copy the file to a legal directory so Aspose can load it. 
            if (currentWorkbookFullName.StartsWith("https://"))
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
                {
                    Description = "Please select a location for the result file.",
                };

                DialogResult pickFolderResult = DialogResult.Cancel;
                Globals.ThisAddIn.UIThreadSyncContext.Send(_ => pickFolderResult = folderBrowserDialog.ShowDialog(), null);

                if (pickFolderResult == DialogResult.OK)
                {
                    try
                    {
                        // The file name is the last '/' segment of the URL: a name ending in
                        // /Model.xlsx gives Model.xlsx, and the result path becomes <chosen
                        // folder>\Model.xlsx.
                        var workbookName = currentWorkbookFullName.Split('/').Last();

                        // Move the file to a user-accessible directory.
                        string parentFolder = FileManagement.FileNameUtils.BuildLegalDir(Path.Combine(Path.GetTempPath(), "lanvora"));
                        Directory.CreateDirectory(parentFolder);
                        string saveCopyPath = Path.Combine(parentFolder, workbookName);
                        currentWorkbook.SaveCopyAs(saveCopyPath);

                        wb = new Aspose.Workbook(saveCopyPath);
                        resultFilePath = Path.Combine(folderBrowserDialog.SelectedPath, workbookName);

                        WorksheetNameMapper.MapToCustomWorksheetNames(wb);

                        return (wb, resultFilePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Demystify(), "Could not load the OneDrive workbook successfully as an Aspose.Workbook.");
                        System.Windows.Forms.MessageBox.Show("Could not load the current active workbook correctly.", "OneDrive Workbook Loading Failed");
                        return (null, null);
                    }
                }

                // The status bar is cleared here because callers treat (null, null) as a quiet
                // stop.
                StatusBarHelper.SafeClearLanvoraStatus();
                return (null, null);
            }

            _logger.Information($"Loading Aspose workbook from {currentWorkbookFullName}");
            wb = new Aspose.Workbook(currentWorkbookFullName);

            WorksheetNameMapper.MapToCustomWorksheetNames(wb);
            resultFilePath = currentWorkbookFullName;

            return (wb, resultFilePath);
        }

        private void ChangeLogButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                var changelog = new ChangeLogViewer();
                changelog.ShowChangeLog();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Failed to show changelog");
            }
        }

        /// <summary>
        /// Toggles the period inserter pane of the current window. When it opens, it loads an
        /// Aspose copy of the workbook and initializes the control with an email client, a delegate
        /// that reloads the workbook, the shared cancellation source and a delegate for the unsaved
        /// prompt. If loading gives no workbook, the pane is hidden again. The loading indicator is
        /// cleared in finally.
        /// </summary>
        private async void TogglePeriodInserterTaskPane_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                Microsoft.Office.Tools.CustomTaskPane taskPane = TaskPaneManager.GetPeriodInserterTaskPaneForCurrentHwnd();
                taskPane.Visible = !taskPane.Visible;
                if (taskPane.Visible)
                {
                    _periodInserterControlHost = (taskPane.Control as PeriodInserterUserControlHost);
                    _periodInserterControlHost.UserControl.Loading = true;

                    try
                    {
                        var (activeWorkbook, _) = await Task.Run(() => GetAsposeIWorkbookAndResultFilePathFromWorkbook(Globals.ThisAddIn.Application.ActiveWorkbook, _activeWorkbookFullName));
                        if (activeWorkbook != null)
                        {
                            EmailClient emailClient = GetToolkitAddInEmailClient(applicationName: "Period Inserter");
                            
                            // The delegates let the control reload the workbook and ask about
                            // unsaved changes later, on its own schedule; the cancellation source
                            // passed in is the field's value at this moment.
                            await _periodInserterControlHost.UserControl.Initialize(new LanvoraWorkbook(activeWorkbook), emailClient, _uiService, _logger, _authenticationManager.UserProfile,
                                () => GetAsposeIWorkbookAndResultFilePathFromWorkbook(Globals.ThisAddIn.Application.ActiveWorkbook, _activeWorkbookFullName), _cancellationTokenSource,
                                () => UnsavedWorkbookPrompt(UnsavedWorkbookPeriodInserterWarning));
                        }
                        else
                        {
                            taskPane.Visible = false;
                        }
                    }
                    finally
                    {
                        _periodInserterControlHost.UserControl.Loading = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Failed to toggle the period inserter task pane");
            }
        }

        /// <summary>
        /// Wraps the synchronous defaults call in a completed task; the first argument is passed as
        /// null.
        /// </summary>
        private Task<CustomModelInformation> GetDefaults(IFunctionsMapperClient functionsMapperClient, bool ignoreCircularRef)
        {
            return Task.FromResult(functionsMapperClient.GetWorkbookDefaults(null, ignoreCircularRef));
        }

        /// <summary>
        /// Returns null when the workbook has no custom XML part with that name, and otherwise
        /// deserializes the stored mapping.
        /// </summary>
        private FunctionMappingStore ReadFunctionMappingXml(IWorkbook workbook)
        {
            string xmlString = workbook.GetCustomXMLData("FunctionMappingStore");
            if (xmlString == null)
            {
                return null;
            }

            return xmlString.FromXml<FunctionMappingStore>();
        }

        /// <summary>
        /// Receives the data bridge window's running state: true shows an in-progress tip and
        /// disables the button, and false clears the tip and re-enables it.
        /// </summary>
        private void DbWindow_EnableDataBridgeWindow(object sender, bool e)
        {
            if (e)
            {
                updateModelDataButton.ScreenTip = "Update in Progress";
                _dataBridgeUpdateIsRunning = true;
            }
            else
            {
                updateModelDataButton.ScreenTip = "";
                _dataBridgeUpdateIsRunning = false;
            }
            updateModelDataButton.Enabled = !_dataBridgeUpdateIsRunning;
        }

        /// <summary>
        /// A null applicationName falls back to ApplicationName, which tells apart support emails
        /// sent by different tools.
        /// </summary>
        private EmailClient GetToolkitAddInEmailClient(string applicationName = null)
        {
            return new EmailClient(_uiService, _logger, _authenticationManager.UserProfile,
                applicationName ?? ApplicationName, _applicationVersion);
        }

        private async void SearchAndDownloadButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                await _searchAndDownloadManager.OpenSearchAndDownloadWindow();
            }
            catch (Exception exc)
            {
                _logger.Error(exc.Demystify(), "Failed to open Search+Download");
                await _uiService.ShowModalDialogAsync("Search+Download Error", "Failed to open the Search+Download window. See logs for more information.", DialogIcon.Error);
            }
        }

        /// <summary>
        /// After the save prompt, loads an Aspose copy, removes the highlights, and saves and
        /// reopens only when something was removed; the dialog then reports the outcome either way.
        /// Errors are logged.
        /// </summary>
        private async void RemoveHightlights()
        {
            try
            {
                if (UnsavedWorkbookPrompt(UnsavedWorkbookRemoveHighlightWarning))
                {
                    ThreadHelper.SetUpAsyncAwaitForVSTO();
                    var (workbook, _) = await Task.Run(() => GetAsposeIWorkbookAndResultFilePathFromWorkbook(Globals.ThisAddIn.Application.ActiveWorkbook, _activeWorkbookFullName));
                    HighlightRemover highlightRemover = new HighlightRemover(workbook, _logger);

                    highlightRemover.RemoveHighlight();

                    if (highlightRemover.IsHighlightRemoved)
                    {
                        highlightRemover.SaveAndOpen();
                    }

                    await _uiService.ShowModalDialogAsync("Highlight Remover", highlightRemover.GetIsHighlightRemovedMessage(), DialogIcon.Info);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Demystify(), "Unable to remove highlights");
            }
        }

        /// <summary>
        /// Before a sheet is deleted, warns if it is one the updater needs. The sheet's defined
        /// name ending in !WS.LanvoraName, quoted where needed, gives its logical name through
        /// RefersToValue, and that value is checked against the required list along with the
        /// standard supplemental test. A sheet without such a name is checked by its visible name
        /// instead.
        /// </summary>
        private void BeforeDeleteSheet_Event(object sheet)
        {
            var requiredTccSheetNumericNames = new List<string> {
                "Front Page",
                "Model",
                "Drivers",
                "Supplemental Data"
            };

            var wb = new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook);
            List<IName> allWbNames = wb.GetNames().ToList();

            var worksheet = (Worksheet)sheet;
            IName worksheetName = allWbNames.FirstOrDefault(n => n.Identifier == WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheet.Name) + "!WS.LanvoraName");
            // Falls back to the visible sheet name when no such defined name exists.
            var numericWorksheetName = worksheetName?.NameIdentifier.WorksheetName ?? worksheet.Name;


            try
            {
                IWorksheet aspoWorksheet = wb.GetWorksheet(numericWorksheetName);
                bool worksheetIsStandardSupp = StandardSupplementalWorksheet.IsStandardSupplementalWorksheet(aspoWorksheet);

                // The single | evaluates both sides; a null RefersToValue simply fails the list
                // check.
                if (requiredTccSheetNumericNames.Contains((string)worksheetName?.RefersToValue) | worksheetIsStandardSupp)
                {
                    // Prompt a warning that the sheet is required for compatibility
                    RequiredWorksheetDeletionWarning();
                }
                else if (requiredTccSheetNumericNames.Contains(worksheet.Name))
                {
                    RequiredWorksheetDeletionWarning();
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex.Demystify(), "Error in BeforeSheetDeleteEvent");
            }
        }

        /// <summary>
        /// Acts only while DisplayAlerts is off, as set by RequiredWorksheetDeletionWarning: it
        /// unprotects the active workbook and turns alerts back on.
        /// </summary>
        private void UnprotectSheet_Event(object Sh)
        {
            if (!Globals.ThisAddIn.Application.DisplayAlerts)
            {
                Globals.ThisAddIn.Application.ActiveWorkbook.Unprotect(Type.Missing);
                Globals.ThisAddIn.Application.DisplayAlerts = true;
            }
        }

        /// <summary>
        /// Asks only when alerts are on, then turns alerts off so that the prompt is not repeated
        /// until UnprotectSheet_Event restores them. On No, the active workbook is unprotected and
        /// then protected again.
        /// </summary>
        private void RequiredWorksheetDeletionWarning()
        {
            if (Globals.ThisAddIn.Application.DisplayAlerts)
            {
                var result = MessageBox.Show("Deleting this worksheet will make your model incompatible with most Dravovo tools including the Updater. Would you like to proceed with deleting this worksheet?", "Dravovo Updater", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                Globals.ThisAddIn.Application.DisplayAlerts = false;

                if (result == DialogResult.No)
                {
                    Globals.ThisAddIn.Application.ActiveWorkbook.Unprotect(Type.Missing);
                    Globals.ThisAddIn.Application.ActiveWorkbook.Protect(Type.Missing, Type.Missing, Type.Missing);
                }
            }
        }

        /// <summary>
        /// Returns true when no sheet has work past the customizable range or when the user chooses
        /// Yes; it returns false only when the user declines.
        /// </summary>
        private bool WarnUserForWorkBeyondCustomizableRange(IWorkbook workbook)
        {
            List<string> sheetsWithWorkOutsideColumnRange = new List<string>();
            if (!WorkbookCompatibilityChecker.CheckForWorkBeyondCustomizableRange(workbook, ref sheetsWithWorkOutsideColumnRange))
            {
                return true;
            }

            var warningMessage = $"There is work to the right of the working range " +
                $"(20 columns right of the last FY column) on the " +
                $"{StringHelper.CreateWorksheetListString(sheetsWithWorkOutsideColumnRange)}. This work will not be preserved by the Updater.";
            return MessageBox.Show($"Error code: 2.4.0 (Customizations Right of the Working Range){Environment.NewLine} " +
                $"{Environment.NewLine}{warningMessage} " +
                $"{Environment.NewLine} " +
                $"{Environment.NewLine}Would you like to continue with the update?", "Dravovo Updater", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes;
        }

        /// <summary>
        /// Same contract as the range warning, for charts placed on sheets where the updater cannot
        /// keep them; proceeding removes those charts.
        /// </summary>
        private bool WarnUserForIncompatibleCharts(IWorkbook workbook)
        {
            List<string> worksheetsWithIncompatibleCharts = new List<string>();
            if (!WorkbookCompatibilityChecker.CheckForIncompatibleCharts(workbook, ref worksheetsWithIncompatibleCharts))
            {
                return true;
            }

            var errorMessage = $"Error: There are incompatible charts added to the {StringHelper.CreateWorksheetListString(worksheetsWithIncompatibleCharts)}.";

            var solutionMessage = $"Solution: Please move the charts to a custom worksheet or their own chartsheets to ensure they're preserved.";

            return (MessageBox.Show($"Error code: 2.8.0 (Incompatible Charts){Environment.NewLine} " +
                $"{Environment.NewLine}{errorMessage}" +
                $"{Environment.NewLine}" +
                $"{Environment.NewLine}{solutionMessage}" +
                $"{Environment.NewLine}" +
                $"{Environment.NewLine}You may proceed with the Update but your charts will be removed. Would you like to continue with the update?", "Dravovo Updater", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes);
        }

        private async void checkForAddinUpdatesButton_Click(object sender, RibbonControlEventArgs e)
        {
            await Globals.ThisAddIn.vstoUpdateManager.CheckAndDownloadAddinUpdates();
        }

        /// <summary>
        /// Uses NotifyUser with iconVisible false, so the tray icon is hidden right after the
        /// balloon is requested; the context menu is empty.
        /// </summary>
        public void CreateRestartRequiredNotification()
        {
            try
            {
                const string balloonTipTitle = "Excel restart required!";
                string balloonTipText = $"Please restart Excel to install the update";

                const string notifyText = "Dravovo - Update Notifications";
                var toolTipIcon = ToolTipIcon.Info;
                var contextMenu = new ContextMenu();

                var icon = Icon.FromHandle(Properties.Resources.Update_model_64x64.GetHicon());

                NotifyUser(balloonTipTitle: balloonTipTitle,
                    balloonTipText: balloonTipText,
                    notifyText: notifyText,
                    tooltipIcon: toolTipIcon,
                    contextMenu: contextMenu,
                    icon: icon,
                    iconVisible: false);
            }
            catch (Exception Ex)
            {
                _logger.Error(Ex, "Exception occured when creating restart required notification");
            }
        }

        /// <summary>
        /// Quitting Excel lets the downloaded add-in version install at the next start.
        /// </summary>
        private void RestartToInstallButton_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.Application.Quit();
        }

        /// <summary>
        /// Reads the row-grouping flag first, because the settings dialog shows that option only
        /// from this value.
        /// </summary>
        private async void updaterSettingsButton_Click(object sender, RibbonControlEventArgs e)
        {
            ThreadHelper.SetUpAsyncAwaitForVSTO();

            bool preserveRowGroupingFeatureFlagValue = (await FeatureFlagClient.IsEnabled(FeatureKeys.EnablePreserveRowGrouping, _logger, _authenticationService.Jwt).ConfigureAwait(false)).BoolValue;
            UpdaterSettingsForm.ShowDialog(preserveRowGroupingFeatureFlagValue);
        }

        private void removeHighlightButton_Click(object sender, RibbonControlEventArgs e)
        {
            RemoveHightlights();
        }

        private void installFormulasButton_Click(object sender, RibbonControlEventArgs e)
        {
            Process.Start(FormulasAddindownloadLink);
        }

        /// <summary>
        /// Asks the formulas add-in over the web socket to recalculate its cells; failures are
        /// logged as warnings.
        /// </summary>
        private async void refreshFormulasButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                await Globals.ThisAddIn.webSocketConnectionManager.RequestAddinToRecalculateCells().ConfigureAwait(false);
            }
            catch (Exception error)
            {
                _logger.Warning($@"Error while calling the refresh button: {error.Message}", error);
            }
        }

        private async void buildTableButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                await Globals.ThisAddIn.webSocketConnectionManager.RequestAddinToOpenDashboardBuilder().ConfigureAwait(false);
            }
            catch (Exception error)
            {
                _logger.Warning($@"Error while calling the build table button: {error.Message}", error);
            }
        }

        private async void insertFormulasButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                await Globals.ThisAddIn.webSocketConnectionManager.RequestAddinToOpenCompanyData().ConfigureAwait(false);
            }
            catch (Exception error)
            {
                _logger.Warning($@"Error while calling the build table button: {error.Message}", error);
            }
        }

        /// <summary>
        /// The new connection choice applies only after Excel restarts, which is why only a message
        /// is shown. The choice is saved only when the combined-addins flag is on, so with the flag
        /// off the checkbox change is not kept.
        /// </summary>
        private void AddinConnected_Click(object sender, RibbonControlEventArgs e)
        {
            if (AddinsConnected.Checked)
            {
                MessageBox.Show("Please restart Excel to complete Dravovo Formulas connection", "Dravovo Excel Add-in",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Please restart Excel to complete removing Dravovo Formulas connection", "Dravovo Excel Add-in",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (_combinedAddinsIsEnabled)
            {
                Properties.ToolkitAddin.Default.AddinsConnectionEnabled = AddinsConnected.Checked;
                Properties.ToolkitAddin.Default.Save();
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tray icon created in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every ribbon control and sets its first state. The formula buttons start
        /// disabled with the loading tip, the find button starts disabled until Search+Download
        /// initializes, and the notification group, cancel button and staff menu start hidden. The
        /// template menu is dynamic, so ItemsLoading fires each time it opens. Group order in the
        /// tab follows the Add calls, and Load is wired to ToolkitRibbon_Load.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            notifyIcon = new NotifyIcon(components);
            tab1 = Factory.CreateRibbonTab();
            notificationGroup = Factory.CreateRibbonGroup();
            importGroup = Factory.CreateRibbonGroup();
            dravovoFormulasGroup = Factory.CreateRibbonGroup();
            dbGroup = Factory.CreateRibbonGroup();
            dravovoToolsGroup = Factory.CreateRibbonGroup();
            sourceDocumentsGroup = Factory.CreateRibbonGroup();
            supportOptionsGroup = Factory.CreateRibbonGroup();
            accountOptionsGroup = Factory.CreateRibbonGroup();
            newVersionFlagButton = Factory.CreateRibbonButton();
            restartButton = Factory.CreateRibbonButton();
            findAModelButton = Factory.CreateRibbonButton();
            insertFormulasButton = Factory.CreateRibbonButton();
            buildTableButton = Factory.CreateRibbonButton();
            refreshFormulasButton = Factory.CreateRibbonButton();
            updateModelDataButton = Factory.CreateRibbonButton();
            insertPeriodsButton = Factory.CreateRibbonButton();
            insertTemplateMenu = Factory.CreateRibbonMenu();
            fullModelUpdateButton = Factory.CreateRibbonButton();
            cancelFullModelUpdateButton = Factory.CreateRibbonButton();
            fullModelUpdateSettingsButton = Factory.CreateRibbonButton();
            removeHighlightsButton = Factory.CreateRibbonButton();
            auditSourcesButton = Factory.CreateRibbonButton();
            contactSupportButton = Factory.CreateRibbonButton();
            helpCenterButton = Factory.CreateRibbonButton();
            staffMenu = Factory.CreateRibbonMenu();
            staffOfflineUpdateButton = Factory.CreateRibbonButton();
            staffOpenLogsFolderButton = Factory.CreateRibbonButton();
            staffChangeLogButton = Factory.CreateRibbonButton();
            staffCheckForAddinUpdatesButton = Factory.CreateRibbonButton();
            accountMenu = Factory.CreateRibbonSplitButton();
            AddinsConnected = Factory.CreateRibbonCheckBox();
            signInOutButton = Factory.CreateRibbonButton();
            insertCustomTemplateSubMenu = Factory.CreateRibbonMenu();
            tab1.SuspendLayout();
            notificationGroup.SuspendLayout();
            importGroup.SuspendLayout();
            dravovoFormulasGroup.SuspendLayout();
            dbGroup.SuspendLayout();
            dravovoToolsGroup.SuspendLayout();
            sourceDocumentsGroup.SuspendLayout();
            supportOptionsGroup.SuspendLayout();
            accountOptionsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            notifyIcon.Text = "notifyIcon";
            notifyIcon.Visible = true;
            // 
            // tab1
            // 
            tab1.Groups.Add(notificationGroup);
            tab1.Groups.Add(importGroup);
            tab1.Groups.Add(dravovoFormulasGroup);
            tab1.Groups.Add(dbGroup);
            tab1.Groups.Add(dravovoToolsGroup);
            tab1.Groups.Add(sourceDocumentsGroup);
            tab1.Groups.Add(supportOptionsGroup);
            tab1.Groups.Add(accountOptionsGroup);
            tab1.Label = "Lanvora";
            tab1.Name = "tab1";
            // 
            // notificationGroup
            // 
            notificationGroup.Items.Add(newVersionFlagButton);
            notificationGroup.Items.Add(restartButton);
            notificationGroup.Name = "notificationGroup";
            notificationGroup.Visible = false;
            // 
            // importGroup
            // 
            importGroup.Items.Add(findAModelButton);
            importGroup.Name = "importGroup";
            // 
            // dravovoFormulasGroup
            // 
            dravovoFormulasGroup.Items.Add(insertFormulasButton);
            dravovoFormulasGroup.Items.Add(buildTableButton);
            dravovoFormulasGroup.Items.Add(refreshFormulasButton);
            dravovoFormulasGroup.Label = "Dravovo Formulas";
            dravovoFormulasGroup.Name = "dravovoFormulasGroup";
            // 
            // dbGroup
            // 
            dbGroup.Items.Add(updateModelDataButton);
            dbGroup.Label = "Data Bridge";
            dbGroup.Name = "dbGroup";
            // 
            // dravovoToolsGroup
            // 
            dravovoToolsGroup.Items.Add(insertPeriodsButton);
            dravovoToolsGroup.Items.Add(insertTemplateMenu);
            dravovoToolsGroup.Items.Add(fullModelUpdateButton);
            dravovoToolsGroup.Items.Add(cancelFullModelUpdateButton);
            dravovoToolsGroup.Items.Add(fullModelUpdateSettingsButton);
            dravovoToolsGroup.Items.Add(removeHighlightsButton);
            dravovoToolsGroup.Label = "Tools for Models";
            dravovoToolsGroup.Name = "dravovoToolsGroup";
            // 
            // sourceDocumentsGroup
            // 
            sourceDocumentsGroup.Items.Add(auditSourcesButton);
            sourceDocumentsGroup.Label = "Source Docs";
            sourceDocumentsGroup.Name = "sourceDocumentsGroup";
            // 
            // supportOptionsGroup
            // 
            supportOptionsGroup.Items.Add(contactSupportButton);
            supportOptionsGroup.Items.Add(helpCenterButton);
            supportOptionsGroup.Items.Add(staffMenu);
            supportOptionsGroup.Label = "Support";
            supportOptionsGroup.Name = "supportOptionsGroup";
            // 
            // accountOptionsGroup
            // 
            accountOptionsGroup.Items.Add(accountMenu);
            accountOptionsGroup.Name = "accountOptionsGroup";
            // 
            // newVersionFlagButton
            // 
            newVersionFlagButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            newVersionFlagButton.Image = Properties.Resources.new_version_1281;
            newVersionFlagButton.Label = "New Version Available";
            newVersionFlagButton.Name = "newVersionFlagButton";
            newVersionFlagButton.ScreenTip = "Click to download latest version";
            newVersionFlagButton.ShowImage = true;
            newVersionFlagButton.Visible = false;
            newVersionFlagButton.Click += new RibbonControlEventHandler(NewVersionAvailableButton_Click);
            // 
            // restartButton
            // 
            restartButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            restartButton.Image = Properties.Resources.restart_1281;
            restartButton.Label = "Restart to install new version";
            restartButton.Name = "restartButton";
            restartButton.ScreenTip = "New version downloaded. Restart Excel to start the installation. Clicking this will quit Excel.";
            restartButton.ShowImage = true;
            restartButton.Visible = false;
            restartButton.Click += new RibbonControlEventHandler(RestartToInstallButton_Click);
            // 
            // findAModelButton
            // 
            findAModelButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            findAModelButton.Enabled = false;
            findAModelButton.Image = Properties.Resources.find_model_1281;
            findAModelButton.Label = "Find a Model";
            findAModelButton.Name = "findAModelButton";
            findAModelButton.ShowImage = true;
            findAModelButton.Click += new RibbonControlEventHandler(SearchAndDownloadButton_Click);
            // 
            // insertFormulasButton
            // 
            insertFormulasButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            insertFormulasButton.Enabled = false;
            insertFormulasButton.Image = Properties.Resources.insert_function_641;
            insertFormulasButton.Label = "Insert Formulas";
            insertFormulasButton.Name = "insertFormulasButton";
            insertFormulasButton.ScreenTip = FormulasLoadingScreenTip;
            insertFormulasButton.ShowImage = true;
            insertFormulasButton.Click += new RibbonControlEventHandler(insertFormulasButton_Click);
            // 
            // buildTableButton
            // 
            buildTableButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            buildTableButton.Enabled = false;
            buildTableButton.Image = Properties.Resources.build_table_641;
            buildTableButton.Label = "Build Table";
            buildTableButton.Name = "buildTableButton";
            buildTableButton.ScreenTip = FormulasLoadingScreenTip;
            buildTableButton.ShowImage = true;
            buildTableButton.Click += new RibbonControlEventHandler(buildTableButton_Click);
            // 
            // refreshFormulasButton
            // 
            refreshFormulasButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            refreshFormulasButton.Enabled = false;
            refreshFormulasButton.Image = Properties.Resources.refresh_data_128;
            refreshFormulasButton.Label = "Refresh Formulas";
            refreshFormulasButton.Name = "refreshFormulasButton";
            refreshFormulasButton.ScreenTip = FormulasLoadingScreenTip;
            refreshFormulasButton.ShowImage = true;
            refreshFormulasButton.Click += new RibbonControlEventHandler(refreshFormulasButton_Click);
            // 
            // updateModelDataButton
            // 
            updateModelDataButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            updateModelDataButton.Image = Properties.Resources.update_model_data_641;
            updateModelDataButton.Label = "Update Model Data";
            updateModelDataButton.Name = "updateModelDataButton";
            updateModelDataButton.ScreenTip = FormulasLoadingScreenTip;
            updateModelDataButton.ShowImage = true;
            updateModelDataButton.Click += new RibbonControlEventHandler(UpdateModelDataButton_Click);
            // 
            // insertPeriodsButton
            // 
            insertPeriodsButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            insertPeriodsButton.Image = Properties.Resources.insert_period_128;
            insertPeriodsButton.Label = "Insert Periods";
            insertPeriodsButton.Name = "insertPeriodsButton";
            insertPeriodsButton.ShowImage = true;
            insertPeriodsButton.Click += new RibbonControlEventHandler(TogglePeriodInserterTaskPane_Click);
            // 
            // insertTemplateMenu
            // 
            insertTemplateMenu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            insertTemplateMenu.Dynamic = true;
            insertTemplateMenu.Image = Properties.Resources.insert_template_641;
            insertTemplateMenu.Label = "Insert Template";
            insertTemplateMenu.Name = "insertTemplateMenu";
            insertTemplateMenu.ScreenTip = "Insert Drop-in Template";
            insertTemplateMenu.ShowImage = true;
            insertTemplateMenu.ItemsLoading += new RibbonControlEventHandler(TemplateInserterGroup_ItemsLoading);
            // 
            // fullModelUpdateButton
            // 
            fullModelUpdateButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            fullModelUpdateButton.Image = Properties.Resources.update_full_model_641;
            fullModelUpdateButton.Label = "Update Full Model";
            fullModelUpdateButton.Name = "fullModelUpdateButton";
            fullModelUpdateButton.ShowImage = true;
            fullModelUpdateButton.Click += new RibbonControlEventHandler(UpdaterButton_Click);
            // 
            // cancelFullModelUpdateButton
            // 
            cancelFullModelUpdateButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            cancelFullModelUpdateButton.Image = Properties.Resources.cancel_update_full_model_641;
            cancelFullModelUpdateButton.Label = "Cancel Update";
            cancelFullModelUpdateButton.Name = "cancelFullModelUpdateButton";
            cancelFullModelUpdateButton.ShowImage = true;
            cancelFullModelUpdateButton.Visible = false;
            cancelFullModelUpdateButton.Click += new RibbonControlEventHandler(CancelUpdateButton_Click);
            // 
            // fullModelUpdateSettingsButton
            // 
            fullModelUpdateSettingsButton.Image = Properties.Resources.updater_settings_642;
            fullModelUpdateSettingsButton.Label = " Updater Settings";
            fullModelUpdateSettingsButton.Name = "fullModelUpdateSettingsButton";
            fullModelUpdateSettingsButton.ShowImage = true;
            fullModelUpdateSettingsButton.Click += new RibbonControlEventHandler(updaterSettingsButton_Click);
            // 
            // removeHighlightsButton
            // 
            removeHighlightsButton.Image = Properties.Resources.remove_highlights_128;
            removeHighlightsButton.Label = "Remove Highlights";
            removeHighlightsButton.Name = "removeHighlightsButton";
            removeHighlightsButton.ShowImage = true;
            removeHighlightsButton.Click += new RibbonControlEventHandler(removeHighlightButton_Click);
            // 
            // auditSourcesButton
            // 
            auditSourcesButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            auditSourcesButton.Image = Properties.Resources.audit_sources_641;
            auditSourcesButton.Label = "Audit Sources";
            auditSourcesButton.Name = "auditSourcesButton";
            auditSourcesButton.ShowImage = true;
            auditSourcesButton.Click += new RibbonControlEventHandler(SourceFileAttributionButton_Click);
            // 
            // contactSupportButton
            // 
            contactSupportButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            contactSupportButton.Image = Properties.Resources.contact_us_641;
            contactSupportButton.Label = "Contact Us";
            contactSupportButton.Name = "contactSupportButton";
            contactSupportButton.ShowImage = true;
            contactSupportButton.Click += new RibbonControlEventHandler(ContactSupportButton_Click);
            // 
            // helpCenterButton
            // 
            helpCenterButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            helpCenterButton.Image = Properties.Resources.help_center_641;
            helpCenterButton.Label = "Help Center";
            helpCenterButton.Name = "helpCenterButton";
            helpCenterButton.ShowImage = true;
            helpCenterButton.Click += new RibbonControlEventHandler(HelpCenterButton_Click);
            // 
            // staffMenu
            // 
            staffMenu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            staffMenu.Image = Properties.Resources.updater_settings_641;
            staffMenu.Items.Add(staffOfflineUpdateButton);
            staffMenu.Items.Add(staffOpenLogsFolderButton);
            staffMenu.Items.Add(staffChangeLogButton);
            staffMenu.Items.Add(staffCheckForAddinUpdatesButton);
            staffMenu.Label = "Staff Options";
            staffMenu.Name = "staffMenu";
            staffMenu.ShowImage = true;
            staffMenu.Visible = false;
            // 
            // staffOfflineUpdateButton
            // 
            staffOfflineUpdateButton.Label = "Offline Update";
            staffOfflineUpdateButton.Name = "staffOfflineUpdateButton";
            staffOfflineUpdateButton.ShowImage = true;
            staffOfflineUpdateButton.Click += new RibbonControlEventHandler(OfflineUpdateButton_Click);
            // 
            // staffOpenLogsFolderButton
            // 
            staffOpenLogsFolderButton.Label = "Open Logs Folder";
            staffOpenLogsFolderButton.Name = "staffOpenLogsFolderButton";
            staffOpenLogsFolderButton.ShowImage = true;
            staffOpenLogsFolderButton.Click += new RibbonControlEventHandler(OpenLogsFolderButton_Click);
            // 
            // staffChangeLogButton
            // 
            staffChangeLogButton.Label = "Change Log";
            staffChangeLogButton.Name = "staffChangeLogButton";
            staffChangeLogButton.ShowImage = true;
            staffChangeLogButton.Click += new RibbonControlEventHandler(ChangeLogButton_Click);
            // 
            // staffCheckForAddinUpdatesButton
            // 
            staffCheckForAddinUpdatesButton.Label = "Check for addin updates";
            staffCheckForAddinUpdatesButton.Name = "staffCheckForAddinUpdatesButton";
            staffCheckForAddinUpdatesButton.ShowImage = true;
            staffCheckForAddinUpdatesButton.Click += new RibbonControlEventHandler(checkForAddinUpdatesButton_Click);
            // 
            // accountMenu
            // 
            accountMenu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            accountMenu.Image = Properties.Resources.my_account_128;
            accountMenu.Items.Add(AddinsConnected);
            accountMenu.Items.Add(signInOutButton);
            accountMenu.Label = "My Account";
            accountMenu.Name = "accountMenu";
            accountMenu.Click += new RibbonControlEventHandler(UserNameButton_Click);
            // 
            // AddinsConnected
            // 
            AddinsConnected.Label = "Connect Dravovo Formulas";
            AddinsConnected.Name = "AddinsConnected";
            AddinsConnected.Click += new RibbonControlEventHandler(AddinConnected_Click);
            // 
            // signInOutButton
            // 
            signInOutButton.Image = Properties.Resources.sign_out;
            signInOutButton.Label = "Sign In";
            signInOutButton.Name = "signInOutButton";
            signInOutButton.ShowImage = true;
            signInOutButton.Click += new RibbonControlEventHandler(SignInSignOutButton_Click);
            // 
            // insertCustomTemplateSubMenu
            // 
            insertCustomTemplateSubMenu.Label = "My templates";
            insertCustomTemplateSubMenu.Name = "insertCustomTemplateSubMenu";
            // 
            // ToolkitRibbon
            // 
            this.Name = "ToolkitRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(tab1);
            this.Load += new RibbonUIEventHandler(ToolkitRibbon_Load);
            tab1.ResumeLayout(false);
            tab1.PerformLayout();
            notificationGroup.ResumeLayout(false);
            notificationGroup.PerformLayout();
            importGroup.ResumeLayout(false);
            importGroup.PerformLayout();
            dravovoFormulasGroup.ResumeLayout(false);
            dravovoFormulasGroup.PerformLayout();
            dbGroup.ResumeLayout(false);
            dbGroup.PerformLayout();
            dravovoToolsGroup.ResumeLayout(false);
            dravovoToolsGroup.PerformLayout();
            sourceDocumentsGroup.ResumeLayout(false);
            sourceDocumentsGroup.PerformLayout();
            supportOptionsGroup.ResumeLayout(false);
            supportOptionsGroup.PerformLayout();
            accountOptionsGroup.ResumeLayout(false);
            accountOptionsGroup.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
