using MdsRequests.Auth.App;
using System;
using System.Threading.Tasks;
using ToolkitUtilities;
using ToolkitUtilities.Emailing;
using ToolkitUtilities.MDS;
using ToolkitUtilities.SourceFileAttributionDao;
using ToolkitUtilities.UIServiceInterfaces;
using Serilog;
using XlInterface;
using SourceFileAttribution.Properties;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;

namespace SourceFileAttribution
{
    public class SourceFileAttributionManager
    {
        // Utilities
        private ILogger logger;
        private string ApplicationVersion;

        // Application information
        private string ApplicationName = "Audit Sources";

        // UI Service
        private readonly IUIService uiService;
        private readonly IEmailClient emailClient;

        // Active workbook
        private string activeWorkbookFullName;

        // Dao row attribution object
        private ISourceFileAttributionDao sourceFileAttributionDao;

        // ContactSupportMessageBox
        private const string dialogTitle = "Audit Sources";

        private const string supportMessage =
            "An unexpected error has occurred. Would you like to contact Support for assistance?";

        // Asynchronous handling
        private SemaphoreSlim semaphore;
        private ConcurrentDictionary<string, SourceFileAttributionMain> controllers =
            new ConcurrentDictionary<string, SourceFileAttributionMain>();
        // SFA Window
        // Every workbook has its own window
        Dictionary<string, ISourceFileAttributionWinodow> windows =
            new Dictionary<string, ISourceFileAttributionWinodow>();
        ConcurrentDictionary<string, bool> initializedWorkbooks = new ConcurrentDictionary<string, bool>();

        public SourceFileAttributionManager(ILogger logger, IUIService uiService, IEmailClient emailClient,
            string applicationVersion)
        {
            this.logger = logger;
            this.uiService = uiService;
            this.ApplicationVersion = applicationVersion;
            this.emailClient = emailClient;
            this.semaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Determines whether use old workbookqa api or the mds api, florence urls etc for the SFA feature
        /// </summary>
        /// <param name="useMdsUrl"></param>
        /// <param name="userJWT"></param>
        public void SetSourceFileAttributionProvider(bool useMdsUrl, string userJWT)
        {
            // select the api url and the respective token
            string url = useMdsUrl
                ? Resources.SourceFileAttributionMdsUrl
                : Resources.WorkbookQaBaseUrl;

            // The resource token is the default. With the MDS url it is replaced by the user JWT,
            // and the JWT is passed to the DAO in both cases.
            string token = Resources.SourceFileAttributionApiToken;

            if (useMdsUrl)
            {
                token = userJWT;
            }

            // Controllers created afterwards capture this DAO instance. Call this before
            // InitializeController, or new controllers get a null DAO.
            sourceFileAttributionDao =
                new WorkbookQaSourceFileAttributionDao(logger, url, token, null, userJWT);
        }

        /// <summary>
        /// Sets the active workbook and should be called before anything else when invoked by the SFA
        /// </summary>
        /// <param name="activeWorkbookFullName"></param>
        public void SetActiveWorkbookFullName(string activeWorkbookFullName)
        {
            this.activeWorkbookFullName = activeWorkbookFullName;
        }

        /// <summary>
        /// This method initializes the SFA for a given workbook.
        /// </summary>
        /// <param name="workbookFullName"></param>
        /// <param name="emailClient"></param>
        /// <param name="auditSourcesForTfEnabled"></param>
        /// <param name="mdsClient"></param>
        /// <param name="workbook"></param>
        /// <returns></returns>
        public async Task<bool> InitializeController(string workbookFullName, EmailClient emailClient,
            bool auditSourcesForTfEnabled, IMDSClient mdsClient, IWorkbook workbook = null)
        {
            // Wait for other instances to complete (synchronized access to the dictionary)
            semaphore.Wait();
            // Only the check-and-mark step runs under the semaphore. The slow initialization below
            // runs outside it, so other workbooks are not blocked while one initializes.
            try
            {
                // store the active workbook name in its own variable for easy access
                // why not use the active workbook object in the application?
                // this method can be called without the active workbook set as such we have to set it,
                // within this method
                activeWorkbookFullName = workbookFullName;

                // A caller that arrives while initialization is still running sees the false
                // placeholder and returns false at once. It does not wait for the result. Only a
                // completed initialization returns true.
                if (initializedWorkbooks.ContainsKey(workbookFullName))
                {
                    // This class was called by multiple subscribers, however the SFA for that workbook
                    // has already been initialized
                    return initializedWorkbooks[workbookFullName];
                }
                else
                {
                    // Set this up even before the initialization to prevent
                    // multiple instances of SFA initialization
                    initializedWorkbooks[workbookFullName] = false;
                }
            }
            finally
            {
                semaphore.Release();
            }

            try
            {
                logger.Information($"Initializing SFA for {workbookFullName}...");

                // Instantiate the main SFA controller object
                SourceFileAttributionMain controller = new SourceFileAttributionMain(
                    logger,
                    sourceFileAttributionDao,
                    mdsClient);

                // Map the controller object to the input workbook
                controllers[workbookFullName] = controller;

                // The controller is stored before this await and the flag is set to true after it.
                // A true flag therefore always has a controller entry behind it, and the direct
                // controller lookups elsewhere rely on that.
                await controller.Initialize(workbook, emailClient, workbookFullName,
                    auditSourcesForTfEnabled);

                logger.Information($"Initialization completed for {workbookFullName}");

                initializedWorkbooks[workbookFullName] = true;
            }
            catch (Exception ex)
            {
                // Removing the flag, rather than leaving it false, lets a later call retry. That
                // call overwrites the controller entry left behind here.
                var ignoreResult = initializedWorkbooks.TryRemove(workbookFullName, out bool deletionSuccessful);
                logger.Error(ex, "Error while initializing SFA");

                // Additional verbose logging in order to figure out if the exception is
                // a false negative or positive
                logger.Information(ex,
                    $"Error while initializing SFA for {workbookFullName} - Deletion Success: {deletionSuccessful}");

                return false;
            }

            return true;
        }

        /// <summary>
        /// This is where everything happens
        /// </summary>
        /// <param name="userProfile"></param>
        /// <param name="activeWorkbookName"></param>
        /// <param name="activeCellInWorkbook"></param>
        /// <param name="newUI"></param>
        public void OpenAuditSourcesWindow(UserProfile userProfile, string activeWorkbookName,
            IRange activeCellInWorkbook = null, bool newUI = false)
        {
            // The SFA needs to be initialized first before the window is displayed
            if (string.IsNullOrEmpty(activeWorkbookName) || !initializedWorkbooks.ContainsKey(activeWorkbookName) ||
                !initializedWorkbooks[activeWorkbookName])
            {
                return;
            }

            // A controller that recorded an exception never shows a window. The user is offered
            // support instead on every attempt.
            if (controllers[activeWorkbookName].Exception != null)
            {
                // AskAndContactSupport is async void, so this method returns before the dialog is
                // answered, and its exceptions do not reach this caller.
                AskAndContactSupport(activeWorkbookName, controllers[activeWorkbookName].Exception, userProfile);
                return;
            }

            // If the window does not exist yet or was closed, create and show it
            if (!windows.ContainsKey(activeWorkbookName) || windows[activeWorkbookName].IsDisposed)
            {
                logger.Information($"OpenAuditSourcesWindow before Instantiation");

                ISourceFileAttributionWinodow winodow = !newUI
                    ? (ISourceFileAttributionWinodow)new SourceFileAttributionWindow(
                        logger,
                        controllers[activeWorkbookName],
                        userProfile,
                        activeCellInWorkbook)
                    : (ISourceFileAttributionWinodow)new SourceFileAttributionWindowNew(
                        logger,
                        controllers[activeWorkbookName],
                        emailClient,
                        userProfile,
                        uiService,
                        activeWorkbookName,
                        activeCellInWorkbook);

                windows[activeWorkbookName] = winodow;

                // Display a Loading ... UI in Excel while the UI is loading
                var loadingWindow = new LoadingWindow();
                // UpdateDataSourceOrderProperty runs synchronously between Show and Close, so the
                // loading window covers exactly that work.
                loadingWindow.Show();

                // Capital IQ formulas is source_order value is not filled
                if (!controllers[activeWorkbookName].WorkbookContainsDravovoFormulas)
                {
                    controllers[activeWorkbookName].UpdateDataSourceOrderProperty();
                }

                // Close the Loading Window after DataSourceOrder is filled with values
                if (!loadingWindow.IsDisposed)
                {
                    loadingWindow.Close();
                    loadingWindow.Dispose();
                }

                winodow.ShowDialog();
            }

            // If window already exists and it is not disposed and was already activated previously,
            // bring it up to the front
            if (windows.ContainsKey(activeWorkbookName) && !windows[activeWorkbookName].IsDisposed &&
                windows[activeWorkbookName].IsActivatedBefore)
            {
                // Capital IQ formulas is source_order value is not filled
                if (!controllers[activeWorkbookName].WorkbookContainsDravovoFormulas)
                {
                    controllers[activeWorkbookName].UpdateDataSourceOrderProperty();
                }

                // Bring the window to the front
                windows[activeWorkbookName].Activate();
            }
        }

        /// <summary>
        /// This method determines if a selected cell in Excel has a data source.
        /// This method is only called when the active workbook is a Lanvora workbook.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public CellDataSourceResult CheckIfCellHasDataSource(IRange cell)
        {
            // This returns Loading both while initialization is in progress and after it failed,
            // because in both cases the flag is not true.
            if (!IsWorkbookInitialized(activeWorkbookFullName))
            {
                return new CellDataSourceResult(DataSourceCheckResult.Loading, null);
            }

            return controllers[activeWorkbookFullName].CheckIfCellHasDataSource(cell);
        }

        /// <summary>
        /// Performs the "Preview source" action by opening the data source in the browser
        /// </summary>
        /// <param name="identifier"></param>
        public void OpenValueUrlInBrowser(string identifier)
        {
            // The active workbook must have a controller. A missing key throws
            // KeyNotFoundException, and a null name throws ArgumentNullException.
            controllers[activeWorkbookFullName].OpenValueUrlInBrowserByIdentifier(identifier);
        }

        /// <summary>
        /// Performs the "Copy citation" action
        /// </summary>
        /// <param name="identifier"></param>
        public void CopyCitationToClipboard(string identifier)
        {
            controllers[activeWorkbookFullName].CopyCitationToClipboardByIdentifier(identifier);
        }

        /// <summary>
        /// View the selected cell in the SFA window
        /// </summary>
        /// <param name="activeWorkbookName"></param>
        public void ViewSelectedCellInWindow(string activeWorkbookName, IRange cell, UserProfile userProfile)
        {
            // For an existing window the cell is set first. For a new window the cell is passed
            // through the constructor instead.
            UpdateSelectedCell(cell);
            OpenAuditSourcesWindow(userProfile, activeWorkbookName, cell);
        }

        /// <summary>
        /// Contact support flow from the OpenAuditSourcesWindow method
        /// </summary>
        /// <param name="cell"></param>
        public void ContactSupport(IRange cell)
        {
            controllers[activeWorkbookFullName].ContactSupportWithData(cell);
        }

        /// <summary>
        /// Update the selected cell in the open SFA window to the new SFA selected cell
        /// </summary>
        /// <param name="cell"></param>
        public void UpdateSelectedCell(IRange cell)
        {
            // Nothing happens unless an initialized workbook has an open window, so this is safe
            // to call on every selection change.
            if (!string.IsNullOrEmpty(activeWorkbookFullName) &&
                initializedWorkbooks.ContainsKey(activeWorkbookFullName) &&
                initializedWorkbooks[activeWorkbookFullName] &&
                windows.ContainsKey(activeWorkbookFullName) &&
                !windows[activeWorkbookFullName].IsDisposed)
            {
                windows[activeWorkbookFullName].SetAndShowSelectedCell(cell);
            }
        }

        /// <summary>
        /// Enable / disable the SFA button in the ribbon UI
        /// </summary>
        /// <returns></returns>
        public bool ActivateSFAButton()
        {
            // The active workbook must have a controller, as in OpenValueUrlInBrowser. Either
            // condition enables the button, and the Lanvora check is evaluated first.
            bool isActiveWorkbookLanvora = controllers[activeWorkbookFullName].IsLanvoraWorkbook;
            bool isActiveWorkbookDravovo = controllers[activeWorkbookFullName].WorkbookContainsDravovoFormulas;
            if (isActiveWorkbookLanvora == true)
            {
                logger.Information($"Enabled SFA button because workbook is a valid Dravovo workbook");
                return true;
            }
            else if (isActiveWorkbookDravovo == true)
            {
                logger.Information($"Enabled SFA button because workbook contains Dravovo formulas");
                return true;
            }
            else
            {
                logger.Information(
                    $"Disabled SFA button because workbook is not a Dravovo workbook and does not contain Dravovo formulas either.");
                return false;
            }
        }

        /// <summary>
        /// Close all SFA windows.
        /// This is used during the LogOut flow because only one user should be allowed to view
        /// the SFA window per window.
        /// </summary>
        public void CloseAllWindows()
        {
            // Closing inside the loop does not touch the dictionary. Clearing happens afterwards
            // because changing a Dictionary during foreach throws.
            foreach (var windowKeyPair in windows)
            {
                windowKeyPair.Value.Close();
            }

            this.windows.Clear();
        }

        /// <summary>
        /// The entry stays in the dictionary. OpenAuditSourcesWindow sees IsDisposed and builds a
        /// new window.
        /// </summary>
        public void CloseWindow(string workbookName)
        {
            if (windows.ContainsKey(workbookName) && !windows[workbookName].IsDisposed)
            {
                windows[workbookName].Close();
            }
        }

        /// <summary>
        /// Remove the highlighting on the input active workbook
        /// </summary>
        public void RemoveHighlighting()
        {
            if (!string.IsNullOrEmpty(activeWorkbookFullName) && controllers.ContainsKey(activeWorkbookFullName))
            {
                controllers[activeWorkbookFullName].RemoveCellHighlighting();
            }
        }

        /// <summary>
        /// Apply the cell highlighting on the input active workbook
        /// </summary>
        public void AddHighlighting()
        {
            // Highlighting is applied only once the window has been activated. An empty name finds
            // no window, but a null active name throws in ContainsKey.
            if (windows.ContainsKey(activeWorkbookFullName) && !windows[activeWorkbookFullName].IsDisposed &&
                windows[activeWorkbookFullName].IsActivatedBefore)
            {
                controllers[activeWorkbookFullName].AddCellHighlighting();
            }
        }

        /// <summary>
        /// Has the SFA been initialized for the active workbook?
        /// </summary>
        /// <param name="workbookFullName"></param>
        /// <returns></returns>
        public bool IsWorkbookInitialized(string workbookFullName)
        {
            return !string.IsNullOrEmpty(workbookFullName) &&
                   initializedWorkbooks.ContainsKey(workbookFullName) &&
                   initializedWorkbooks[workbookFullName];
        }

        /// <summary>
        /// Handle resource cleanup when a workbook is closed
        /// </summary>
        /// <param name="workbook"></param>
        public void HandleWorkbookClose(IWorkbook workbook)
        {
            // The window is closed before its entry is dropped, so it is not left open without a
            // reference.
            CloseWindow(workbook.FullName);
            windows.Remove(workbook.FullName);

            var ignoreResult1 = controllers.TryRemove(workbook.FullName, out var _);
            // Dropping the flag means a workbook reopened under the same full name goes through
            // initialization again.
            var ignoreResult2 = initializedWorkbooks.TryRemove(workbook.FullName, out var _);
        }

        /// <summary>
        /// Ask user if they want to contact support and then do it.
        /// </summary>
        private async void AskAndContactSupport(string workbookPath, Exception ex, UserProfile userProfile)
        {
            // Ask the user if they want to Contance support
            var result = await this.uiService.ShowYesNoModalDialogAsync(
                   dialogTitle,
                   supportMessage,
                   DialogIcon.Warning);

            if (result == YesNoDialogResult.Yes)
            {
                // A new client is built per request from the given user profile, independent of
                // the injected emailClient.
                var dravovoEmailClient = new EmailClient(
                    uiService,
                    this.logger,
                    userProfile,
                    ApplicationName,
                    ApplicationVersion);

                var activeWorkbookPath = workbookPath;

                await dravovoEmailClient.TrySendSupportEmail(ex.Message, ex, $"Audit Sources Issue", true,
                    activeWorkbookPath);
            }
        }
    }
}
