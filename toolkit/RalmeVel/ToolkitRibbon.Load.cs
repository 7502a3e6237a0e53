/*
 * Builds the ribbon's runtime when it loads and holds its ribbon-button and cell context-menu
 * handlers. Load creates the logger, imports settings, and builds the authentication, download,
 * source-attribution, WebSocket and update managers. It then subscribes the sign-in handlers and
 * Excel's workbook and sheet events, refreshes the ribbon and starts a silent sign-in. The Audit
 * Sources and Data Bridge handlers work on Excel's active workbook and log any failure instead of
 * letting it escape. The context-menu builder adds a Dravovo Sources popup whose two buttons carry
 * the right-clicked cell's data source identifier.
 */
using System;
using System.Windows.Forms;
using Authentication;
using DataBridge;
using FunctionsMapper;
using Microsoft.Office.Tools.Ribbon;
using SourceFileAttribution;
using ToolkitUtilities.FeatureFlags;
using ToolkitUtilities.MDS;
using XlInterface;

namespace RalmeVel
{
    public partial class ToolkitRibbon
    {
        private const string ReviewDataSourceCaption = "Review Data Source";
        private const string CopyReferenceCaption = "Copy Source Reference";

        // Held so the COM wrappers and their Click sinks live as long as the context menu entries.
        private Microsoft.Office.Core.CommandBarButton _reviewDataSourceMenuButton;
        private Microsoft.Office.Core.CommandBarButton _copyReferenceMenuButton;

        /// <summary>
        /// Loads the ribbon: the logger and settings, the sign-in, the managers the ribbon's tools use, Excel's
        /// events, then signs the user in from the token on disk if there is one.
        /// </summary>
        private void ToolkitRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            // Done before anything below awaits; the click handlers repeat the call at their
            // start.
            ThreadHelper.SetUpAsyncAwaitForVSTO();
            // Must come before the first use of _logger two lines down and before the managers
            // below, which all take the logger.
            InitializeLogger();
            _applicationVersion = typeof(ToolkitRibbon).Assembly.GetName().Version.ToString();
            _logger.Information($"Loading the Lanvora ribbon, version {_applicationVersion}");
            ImportUserSettings();

            // Order matters: the service needs the version read above, the manager needs the
            // service, and the download manager needs both.
            _authenticationService = new LandeZo.SSOEnableAuthService(_logger, _applicationVersion);
            _authenticationManager = new AuthenticationManager(this, _authenticationService, _logger);
            _searchAndDownloadManager = new SearchAndDownloadManager(_logger, _authenticationService, _authenticationManager);
            _sourceFileAttributionManager = new SourceFileAttributionManager(_logger, _uiService, GetToolkitAddInEmailClient("Audit Sources"), _applicationVersion);

            // Stored on ThisAddIn so ThisAddIn_Shutdown can stop its listener when Excel closes;
            // it needs the authentication manager created above.
            Globals.ThisAddIn.webSocketConnectionManager = new WebSocketConnectionManager(_logger, _authenticationManager);
            Globals.ThisAddIn.webSocketConnectionManager.EnableAddinButtons += EnableAddinButtons;
            Globals.ThisAddIn.webSocketConnectionManager.NewDataAvailable += NewDataAvailable;
            Globals.ThisAddIn.vstoUpdateManager = new VstoUpdateManager(_logger);
            // Two StateChanged handlers: one redraws the ribbon for every state, and the lambda
            // acts only when a new version waits for a restart.
            Globals.ThisAddIn.vstoUpdateManager.StateChanged += RefreshUIFromState;
            Globals.ThisAddIn.vstoUpdateManager.StateChanged += (_, state) =>
            {
                if (state.CurrentState == Utilities.State.NewVersionInstalledRestartNeeded)
                {
                    CreateRestartRequiredNotification();
                }
            };

            // Handlers on an ordinary event run in subscription order, which is what puts
            // ActivateWorkbookAfterLogin ahead of the others. Subscribing a new handler above it
            // would change that.
            _authenticationManager.LoggedInEvent += ActivateWorkbookAfterLogin;
            _authenticationManager.LoggedInEvent += InitializeSentrySdk;
            _authenticationManager.LoggedInEvent += InitializeSearchAndDownload;
            _authenticationManager.LoggedInEvent += InitializeDropInTemplateTool;
            _authenticationManager.LoggedInEvent += CheckForUpdatesAfterLogin;
            _authenticationManager.LoggedInEvent += ShareLoginInformation;
            _authenticationManager.LoggedInEvent += EnableDataBridgeAfterLogin;
            _authenticationManager.LoggedInEvent += SetUpSourceFileAttributionAfterLogin;
            _authenticationManager.LoggedInEvent += EnableCustomColumnsAfterLogin;
            _authenticationManager.LoggedInEvent += EnableCombinedAddinsAfterLogin;
            // Sign-out only turns off source file attribution; the other sign-in features get no
            // matching handler here.
            _authenticationManager.LoggedOutEvent += DisableSourceFileAttributionAfterLogout;

            var application = Globals.ThisAddIn.Application;
            application.WorkbookOpen += Application_WorkbookOpenHandler;
            application.WorkbookActivate += Application_WorkbookActivateHandler;
            application.WorkbookBeforeClose += Application_WorkbookCloseHandler;
            application.WorkbookBeforeSave += Application_WorkbookBeforeSave;
            application.WorkbookAfterSave += Application_WorkbookAfterSave;
            application.SheetChange += Application_SheetChange;
            application.SheetBeforeDelete += BeforeDeleteSheet_Event;
            application.SheetActivate += UnprotectSheet_Event;
            application.SheetBeforeRightClick += Application_SheetBeforeRightClick;
            application.ProtectedViewWindowActivate += Application_ProtectedViewWindowActivate;
            application.ProtectedViewWindowDeactivate += Application_ProtectedViewWindowDeactivate;

            // Draws the signed-out ribbon first; LoadUserAfterRibbonLoad is async void, so Load
            // returns at its first await and the ribbon shows before sign-in finishes.
            RefreshRibbonUI();
            LoadUserAfterRibbonLoad();
        }

        /// <summary>
        /// async void has no caller to receive an exception, so everything awaited is wrapped in
        /// the try below.
        /// </summary>
        private async void LoadUserAfterRibbonLoad()
        {
            try
            {
                // Only a true result, meaning a profile was loaded from the stored token, redraws
                // the ribbon as signed in; false leaves the signed-out state.
                if (await _authenticationManager.LoadUserProfileFromJwtAndSendSegmentStartupEvent())
                {
                    _authenticationManager.RefreshUI();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to sign in when the ribbon loaded");
            }
        }

        /// <summary>
        /// Runs the activation of the workbook that was activated before the user signed in (from disk or by Sign In),
        /// first, so that the other sign-in handlers find the active workbook's name set.
        /// </summary>
        private void ActivateWorkbookAfterLogin(object sender, EventArgs e)
        {
            // ActiveWorkbook is null when no workbook window is active, and then there is nothing
            // to activate.
            if (Globals.ThisAddIn.Application.ActiveWorkbook != null)
            {
                Application_WorkbookActivateHandler(Globals.ThisAddIn.Application.ActiveWorkbook);
            }
        }

        /// <summary>Audit Sources: opens the sources of the active workbook's selected cell.</summary>
        private async void SourceFileAttributionButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                // A workbook with unsaved changes is refused before anything else runs. With no
                // workbook open, this property access throws, and the catch below logs it.
                if (!Globals.ThisAddIn.Application.ActiveWorkbook.Saved)
                {
                    MessageBox.Show(UnsavedWorkbookAuditSourcesWarning, "Audit Sources", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // ActiveCell can be null, for example when a chart sheet is active; the manager
                // then receives a null cell.
                IRange activeCell = Globals.ThisAddIn.Application.ActiveCell == null ? null : new Interop.Range(Globals.ThisAddIn.Application.ActiveCell);
                // The feature flag is fetched on every click with the current token, and its
                // BoolValue chooses which Audit Sources window opens.
                var newUi = await FeatureFlagClient.IsEnabled(FeatureKeys.UseNewSFAWindow, _logger, _authenticationService.Jwt);
                // The workbook is identified by _activeWorkbookFullName, set when a workbook is
                // activated, not by reading ActiveWorkbook here.
                _sourceFileAttributionManager.OpenAuditSourcesWindow(_authenticationManager.UserProfile, _activeWorkbookFullName, activeCell, newUi.BoolValue);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to open Audit Sources");
            }
        }

        /// <summary>Data Bridge: opens the Data Bridge window of the active (custom) workbook.</summary>
        private async void UpdateModelDataButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ThreadHelper.SetUpAsyncAwaitForVSTO();
                var workbookFullName = Globals.ThisAddIn.Application.ActiveWorkbook.FullName;
                // Each workbook full name gets at most one live window. Clicking again for the
                // same workbook brings its open window forward, while a closed (disposed) one is
                // replaced below.
                if (_dataBridgeWindow.TryGetValue(workbookFullName, out var openWindow) && !openWindow.IsDisposed)
                {
                    openWindow.Activate();
                    return;
                }

                // The objects depend on each other in this order: workbook wrapper, MDS client
                // with the token, functions mapper using the workbook's mapping XML, defaults,
                // runner, web host client with its highlight manager, then the window.
                var workbook = new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook);
                var mdsClient = new MDSClient(_authenticationService.Jwt);
                var functionsMapperClient = new FunctionsMapperClient(workbook, _logger, mdsClient, ReadFunctionMappingXml(workbook));
                var defaults = await GetDefaults(functionsMapperClient, false);
                var runner = new DataBridgeRunner(workbook, functionsMapperClient, mdsClient, _authenticationService.Jwt, _logger);
                var client = new DataBridgeWebHostClient(runner, defaults, mdsClient, null, _logger, new DataBridgeHighlightManager(workbook, _logger, _authenticationService.Jwt));
                var window = new DataBridgeWindow(defaults, client, _logger);
                window.EnableDataBridgeWindow += DbWindow_EnableDataBridgeWindow;
                // The key is the full name at click time, so the same workbook saved under a new
                // name gets a new window.
                _dataBridgeWindow[workbookFullName] = window;
                window.Show();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to open the Data Bridge");
            }
        }

        /// <summary>Adds the data source menu of the right-clicked cell to the cell's context menu.</summary>
        private void AddReviewDataSourceMenu()
        {
            // The check's result drives the popup: its enabled state, its tooltip, and the
            // identifier both buttons carry.
            var result = _sourceFileAttributionManager.CheckIfCellHasDataSource(new Interop.Range(rightClickedCell));
            // Position 1 puts the popup at the top of the cell menu, and Temporary true means
            // Office doesn't keep it after Excel closes. The tag marks it as this add-in's entry.
            var menu = (Microsoft.Office.Core.CommandBarPopup)GetCellContextMenu().Controls.Add(
                Microsoft.Office.Core.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, 1, true);
            menu.Tag = SFAMenuTag;
            menu.Caption = "Dravovo Sources";
            menu.Enabled = result.enabled;
            menu.TooltipText = result.screenTipMessage;

            var reviewButton = (Microsoft.Office.Core.CommandBarButton)menu.Controls.Add(
                Microsoft.Office.Core.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            reviewButton.Caption = ReviewDataSourceCaption;
            // The identifier travels in the button's Parameter, so the click handler can read it
            // from the button it receives.
            reviewButton.Parameter = result.dataSourceIdentifier;
            reviewButton.Click += SourceFileAttributionReferenceButton_click;
            _reviewDataSourceMenuButton = reviewButton;

            var copyButton = (Microsoft.Office.Core.CommandBarButton)menu.Controls.Add(
                Microsoft.Office.Core.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            copyButton.Caption = CopyReferenceCaption;
            copyButton.Parameter = result.dataSourceIdentifier;
            copyButton.Click += CopyReferenceToClipboardButton_click;
            _copyReferenceMenuButton = copyButton;
        }
    }
}
