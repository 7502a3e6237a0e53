/*
 * Keeps a local database of models in sync with a remote API and opens the search window over it.
 * State moves between Uninitialized, Initializing and Initialized. Initialize creates the
 * repository and either runs the first full download or refreshes data older than
 * refreshFrequency, and a timer repeats RefreshDb on the same period. OpenSearchAndDownloadWindow
 * initializes first or waits for the running initialization, then loads all models and shows the
 * window on its own STA thread. A logout from the service deletes the cached models, and an
 * authentication error during a refresh triggers a forced logout and login prompt through
 * AuthenticationManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Authentication;
using RalmeVel.Properties;
using SearchAndDownloadUI;
using Serilog;
using ToolkitStorage;
using ToolkitStorage.GraphQL;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.Segment;

namespace RalmeVel
{
    public class SearchAndDownloadManager
    {
        private readonly ILogger logger;
        private readonly IAuthenticationService authenticationService;
        private readonly AuthenticationManager authenticationManager;

        /// <summary>
        /// Read by OpenSearchAndDownloadWindow to choose between initializing, waiting or opening
        /// directly. RefreshDb sets it to Initialized on success and to Uninitialized on any
        /// failure.
        /// </summary>
        private State state = State.Uninitialized;
        private Timer refreshTimer;
        /// <summary>
        /// Used both as the timer period and as the staleness limit in Initialize.
        /// </summary>
        private TimeSpan refreshFrequency = TimeSpan.FromHours(6);

        private IModelRepository repo;
        /// <summary>
        /// Assigned only on the first-time path; the Initializing branch of
        /// OpenSearchAndDownloadWindow awaits it.
        /// </summary>
        private Task initializationTask;

        private enum State
        {
            Uninitialized,
            Initializing,
            Initialized
        }

        public SearchAndDownloadManager(ILogger logger, IAuthenticationService authenticationService, AuthenticationManager authenticationManager)
        {
            this.logger = logger;
            this.authenticationService = authenticationService;
            this.authenticationManager = authenticationManager;
            // The due time and period are both refreshFrequency, so the first automatic refresh
            // comes six hours after construction, whenever Initialize runs.
            refreshTimer = new Timer(async _ => await UpdateDbAndHandleExceptions(), null, refreshFrequency, refreshFrequency);
            // Subscribed here so the model cache is cleared on every logout for the life of this
            // object.
            this.authenticationService.LoggedOut += AuthenticationService_LoggedOut;
        }

        public async Task Initialize()
        {
            // immediately create an repo to this singleton instance so that we propagate database-connection
            // exceptions immediately, instead of silently ignoring them in a threaded context
            repo = new ModelRepository(WellKnownPaths.ToolkitStorageDbPath, logger);

            // A null timestamp means no full update has ever finished. For example, a last update
            // 2 hours ago is under 6 hours and skips the refresh, while one 7 hours ago triggers
            // it.
            var lastSuccessfulUpdateTimestamp = repo.GetLastFullUpdateTimestamp();

            if (lastSuccessfulUpdateTimestamp is null)
            {
                // Set before the task starts, so a window request arriving meanwhile awaits
                // initializationTask instead of starting a second download.
                state = State.Initializing;
                // This is a first-time initialization. Models have never been downloaded
                logger.Information($"Initializing Search+Download tool...");
                initializationTask = RefreshDb();
                await initializationTask;

                // RefreshDb catches its own exceptions and reports failure only through state, so
                // the state is the only signal checked here.
                if (state == State.Initialized)
                {
                    logger.Information($"Search+Download tool has been initialized");
                    SegmentTrackDatabaseInitialized();
                }
                else
                {
                    logger.Information($"Search+Download tool failed to initialize");
                    SegmentTrackDatabaseInitializationFailed();
                }
            }
            else
            {
                // Marked Initialized before any refresh because stored data already exists; a
                // failing refresh below still resets it to Uninitialized.
                state = State.Initialized;

                var timeSinceLastSuccessfulUpdate = DateTimeOffset.UtcNow - lastSuccessfulUpdateTimestamp.Value;
                logger.Information($"Last search+download update: {lastSuccessfulUpdateTimestamp.Value}, {timeSinceLastSuccessfulUpdate} ago");

                if (timeSinceLastSuccessfulUpdate < refreshFrequency)
                {
                    logger.Information("Search+Download DB is already up to date, returning");
                }
                else
                {
                    logger.Information("Search+Download DB is out of date, refreshing");
                    await RefreshDb();
                }
                
                logger.Information($"Search+Download tool has been initialized");
            }
        }

        public async Task OpenSearchAndDownloadWindow()
        {
            SegmentTrackSearchInitiated();
            
            // make sure the database is initialized, financial models have been downloaded, etc.
            // if the database is uninitialized, do that here
            // if the database is partially initialized, wait for it to be complete
            // then open the window
            switch (state)
            {
                // Runs the full Initialize inline, with a plain status message in place of the
                // spinner.
                case State.Uninitialized:
                    StatusBarHelper.SafeUpdateStatusBar("Initializing Search+Download...");
                    await Initialize();
                    StatusBarHelper.SafeClearLanvoraStatus();
                    break;
                case State.Initializing:
                    var statusBarCts = new CancellationTokenSource();
                    // The spinner runs until the token is cancelled. The finally block cancels it
                    // and awaits it so the animation stops even if initialization throws, and then
                    // clears the status.
                    var statusBarAnimation = StatusBarHelper.RunProgressSpinnerUntilCancellationOrTimeout("Loading Search+Download", statusBarCts.Token);
                    try
                    {
                        // wait for initialization to complete
                        await initializationTask;
                    }
                    finally
                    {
                        statusBarCts.Cancel();
                        await statusBarAnimation;
                        StatusBarHelper.SafeClearLanvoraStatus();
                    }
                    break;
            }
            
            // Reading every model runs on the thread pool, off the caller's thread.
            var allModels = await Task.Run(() => repo.GetAllModels());

            // The WPF window gets its own thread and dispatcher loop. Dispatcher.Run blocks this
            // thread until the Closed handler calls InvokeShutdown.
            var newThread = new Thread(() =>
            {
                // Windows Form Synchronization Context is required for async/await
                // see https://stackoverflow.com/a/34373841, https://stackoverflow.com/a/76710143
                ThreadHelper.SetUpAsyncAwaitForVSTO();

                // The JWT is read once here, when the window opens.
                var searchAndDownloadWindow = new SearchAndDownloadWindow(logger, authenticationService.Jwt, allModels);
                searchAndDownloadWindow.Show();
                searchAndDownloadWindow.Closed += async (sender2, e2) =>
                {
                    // An unsuccessful window triggers forced logout and re-login before the
                    // dispatcher is shut down.
                    if (!searchAndDownloadWindow.isSuccess)
                    {
                        await authenticationManager.ForceLogoutAndPromptToLogin();
                    }
                    searchAndDownloadWindow.Dispatcher.InvokeShutdown();
                };
                Dispatcher.Run();
            });

            // WPF windows require an STA thread, so this must be set before Start.
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
        }

        public bool IsInitialized()
        {
            return state == State.Initialized;
        }

        /// <summary>
        /// Streams models from the API and upserts them in batches of 1000. For example, 2500
        /// models give two upserts of 1000 and a final one of 500; zero models give a single upsert
        /// of an empty list. The timestamp is written only after all upserts. An authentication
        /// error shows its message, forces logout with isInitialize true and resets state; other
        /// errors are logged and reset state. Nothing is rethrown.
        /// </summary>
        private async Task RefreshDb()
        {
            try
            {
                var sw = Stopwatch.StartNew();
                logger.Information("Refreshing model workbook database...");

                var jwt = authenticationService.Jwt;
                var modelWorkbookGetter = new ModelWorkbookGetter(logger, null);

                logger.Information("Getting models from GraphQL API...");
                var modelCount = 0;
                var upsertBatch = new List<Model>();
                await foreach (var model in modelWorkbookGetter.GetLatestModelsAsync(jwt))
                {
                    modelCount++;
                    upsertBatch.Add(model);
                    // The batch is cleared after each upsert, so the remainder call after the loop
                    // only writes models not yet stored.
                    if (upsertBatch.Count >= 1000)
                    {
                        repo.UpsertModels(upsertBatch);
                        upsertBatch.Clear(); // reset batch
                    }
                }

                // upsert any remainder
                repo.UpsertModels(upsertBatch);

                // update the last updated timestamp
                repo.SetLastFullUpdateTimestamp(DateTimeOffset.UtcNow);

                logger.Information($"Upserted {modelCount} models to DB in {sw.ElapsedMilliseconds}ms");
                SegmentTrackSearchDatabaseRefreshed(sw.ElapsedMilliseconds);

                state = State.Initialized;
            }
            catch (AuthenticationErrorException exc)
            {
                StatusBarHelper.SafeUpdateStatusBar(exc.Message);
                await authenticationManager.ForceLogoutAndPromptToLogin(true);
                logger.Error(exc.Demystify(), "Failed to refresh model workbook database.");
                state = State.Uninitialized;
            }
            catch (Exception exc)
            {
                logger.Error(exc.Demystify(), "Failed to refresh model workbook database.");
                state = State.Uninitialized;
            }
        }

        /// <summary>
        /// repo is null until Initialize runs. Exceptions are logged so that a failing delete does
        /// not disturb the logout that raised this event.
        /// </summary>
        private void AuthenticationService_LoggedOut(object sender, EventArgs e)
        {
            try
            {
                // the repo may not have been initialized yet
                repo?.DeleteAllModels();                    
            }
            catch (Exception exc)
            {
                logger.Error(exc.Demystify(), "Failed to delete model cache on logout");
            }
        }

        /// <summary>
        /// Callback for the timer. Messages containing "User Expired" are logged as warnings and
        /// all others as errors.
        /// </summary>
        private async Task UpdateDbAndHandleExceptions()
        {
            try
            {
                await RefreshDb();
            }
            catch (Exception exc)
            {
                if (exc.Message.Contains("User Expired"))
                {
                    // Log a warning instead of an error for "User Expired" exceptions
                    logger.Warning(exc.Demystify(), "Failed to update Search+Download DB because this user is expired");
                }
                else
                {
                    logger.Error(exc.Demystify(), "Failed to update Search+Download DB");
                }
            }
        }
        
        #region Segment Tracking

        /// <summary>
        /// These tracking methods take the profile from the service rather than from
        /// AuthenticationManager.UserProfile.
        /// </summary>
        private void SegmentTrackDatabaseInitialized()
        {
            ToolkitSegmentWrapper.Track(authenticationService.UserProfile, "Search Database Initialized", SegmentHelper.PropertyDictWithToolkitSessionId);
        }
        
        private void SegmentTrackDatabaseInitializationFailed()
        {
            ToolkitSegmentWrapper.Track(authenticationService.UserProfile, "Search Database Initialization Failed", SegmentHelper.PropertyDictWithToolkitSessionId);
        }

        private void SegmentTrackSearchInitiated()
        {
            ToolkitSegmentWrapper.Track(authenticationService.UserProfile, "Search Initiated", SegmentHelper.PropertyDictWithToolkitSessionId);
        }

        private void SegmentTrackSearchDatabaseRefreshed(long elapsedTimeMs)
        {
            ToolkitSegmentWrapper.Track(authenticationService.UserProfile, "Search Database Refreshed", SegmentHelper.With(SegmentHelper.PropertyDictWithToolkitSessionId, "elapsedTimeMs", elapsedTimeMs));
        }
        #endregion
    }
}
