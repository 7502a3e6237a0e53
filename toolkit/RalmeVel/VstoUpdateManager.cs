/*
 * Checks a JSON update feed, downloads a newer installer into the app-data folder and launches it
 * on request. StartUpdate relies on the path that a successful CheckAndDownloadAddinUpdates
 * stores, and both report through SetState, which raises StateChanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalmeVel.Utilities;
using Serilog;
using ToolkitUtilities;

namespace RalmeVel
{
    /// <summary>
    /// The add-in's own update: asks the update feed (setting AddinUpdateFeedUrl) for the newest version, downloads
    /// its installer, from the feed's own host, when it is newer than this add-in, and starts it. Installing is the installer's (ClickOnce's) work.
    /// </summary>
    public class VstoUpdateManager
    {
        private readonly ILogger logger;
        /// <summary>
        /// Set only after a successful download and never cleared, so StartUpdate can run the same
        /// installer again.
        /// </summary>
        private string downloadedInstallerPath;

        public VstoUpdateManager(ILogger logger)
        {
            this.logger = logger;
        }

        public event EventHandler<StateEventArgs> StateChanged;

        public State CurrentState { get; private set; } = State.NoUpdate;

        public async Task CheckAndDownloadAddinUpdates()
        {
            var feedUrl = Properties.ToolkitAddin.Default.AddinUpdateFeedUrl;
            if (string.IsNullOrEmpty(feedUrl))
            {
                logger.Information("No add-in update feed is set.");
                return;
            }

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var feed = JObject.Parse(await httpClient.GetStringAsync(feedUrl));
                    var latestVersion = new Version((string)feed["version"]);
                    var currentVersion = typeof(VstoUpdateManager).Assembly.GetName().Version;
                    logger.Information($"Add-in version {currentVersion}, newest published {latestVersion}");
                    if (latestVersion <= currentVersion)
                    {
                        SetState(State.NoUpdate);
                        return;
                    }

                    // A relative "installer" value resolves against the feed URL, e.g. "setup.exe"
                    // with a feed at .../updates/feed.json gives .../updates/setup.exe; an
                    // absolute value is kept as is.
                    var installerUrl = new Uri(new Uri(feedUrl), (string)feed["installer"]);
                    // Scheme, user info, host and port must all match the feed's; otherwise the
                    // method returns and the state is left unchanged.
                    if (installerUrl.GetLeftPart(UriPartial.Authority) != new Uri(feedUrl).GetLeftPart(UriPartial.Authority))
                    {
                        logger.Warning($"The add-in installer {installerUrl} is not on the update feed's host; it is not downloaded.");
                        return;
                    }
                    var updatesFolder = Path.Combine(WellKnownPaths.LanvoraAppDataPath, "AddinUpdates");
                    Directory.CreateDirectory(updatesFolder);
                    downloadedInstallerPath = Path.Combine(updatesFolder, Path.GetFileName(installerUrl.LocalPath));
                    File.WriteAllBytes(downloadedInstallerPath, await httpClient.GetByteArrayAsync(installerUrl));
                    SetState(State.NewVersionAvailable);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether network, parse or file, is only logged; CurrentState keeps
                // its previous value.
                logger.Warning(ex, "Checking for add-in updates failed");
            }
        }

        public void StartUpdate()
        {
            if (downloadedInstallerPath == null)
            {
                return;
            }

            Process.Start(new ProcessStartInfo { FileName = downloadedInstallerPath, UseShellExecute = true });
            // The state changes as soon as the installer process starts, not when installing ends.
            SetState(State.NewVersionInstalledRestartNeeded);
        }

        private void SetState(State state)
        {
            // Updated before the event fires so handlers reading CurrentState see the new value;
            // the event fires even when the state is unchanged.
            CurrentState = state;
            StateChanged?.Invoke(this, new StateEventArgs(state));
        }
    }
}
