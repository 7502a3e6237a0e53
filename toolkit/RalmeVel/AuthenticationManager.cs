/*
 * Tracks the user's sign-in state on top of an authentication service, keeping a cached user
 * profile, raising logged-in and logged-out events and sending analytics events. Startup, the
 * sign-in/out button and the forced re-login flow all go through Login, which tries a token stored
 * on disk first and opens interactive login only when asked. Logout goes straight to the service's
 * LogOut. UserProfile is set after each successful login and set to null on logout. LoggedIn reads
 * the service, not the cached profile, so the two can disagree until the next login or logout step
 * runs.
 */
using RalmeVel.Properties;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Serilog;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using Authentication;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Segment;
using SegmentAnalytics;

namespace RalmeVel
{
    public partial class AuthenticationManager
    {
        /// <summary>
        /// Backing field for UserProfile; the logout paths read it directly to tag the tracking
        /// event before it is set to null.
        /// </summary>
        private MdsRequests.Auth.App.UserProfile userProfile;
        public MdsRequests.Auth.App.UserProfile UserProfile
        {
            get { return userProfile; }
            private set { userProfile = value; }
        }

        private readonly ToolkitRibbon ribbon;
        private readonly ILogger logger;
        public readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Sign-in state lives in the service, so this stays correct even while UserProfile is
        /// still null or stale.
        /// </summary>
        public bool LoggedIn => authenticationService.UserIsLoggedIn;

        public event EventHandler LoggedInEvent;
        public event EventHandler LoggedOutEvent;

        public AuthenticationManager(ToolkitRibbon ribbon, IAuthenticationService authenticationService, ILogger logger)
        {
            this.ribbon = ribbon;
            this.logger = logger;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Runs Login and sends the "application opened" event only if it succeeded. The event's
        /// properties are built by nesting the helpers: the session-id dictionary, then
        /// excelVersion and os_version, then hardware info, software info and the install token.
        /// The login result is returned unchanged, so tracking never affects it. showLoginWindow
        /// maps to Login's openApp.
        /// </summary>
        public async Task<bool> LoadUserProfileFromJwtAndSendSegmentStartupEvent(bool showLoginWindow = false, bool loadFromDisk = true)
        {
            var loginSucceeded = await Login(showLoginWindow, loadFromDisk);
            if (loginSucceeded)
            {
                // Task.Run moves the property gathering and tracking off the caller's thread, and
                // the await keeps them finished before the result is returned.
                await Task.Run(() => ToolkitSegmentWrapper.Track(UserProfile, "Toolkit application opened",
                    // Additional Tracking Info here
                    SegmentHelper.WithInstallToken(
                        SegmentHelper.WithSoftwareInfo(
                            SegmentHelper.WithHardwareInfo(
                                SegmentHelper.With(
                                    SegmentHelper.With(SegmentHelper.PropertyDictWithToolkitSessionId,
                                        "excelVersion",
                                        System.Windows.Forms.Application.ProductVersion),
                                    "os_version",
                                    WindowsVersionProvider.VersionDescription),
                                logger),
                            logger,
                            Resources.ApplicationName), logger)));
            }

            return loginSucceeded;
        }

        /// <summary>
        /// This is async void, so a failure would never reach the caller; the catch logs everything
        /// instead. When the user is logged in, it logs out, raises LoggedOutEvent, tracks with
        /// is_forced false and then clears the profile. Otherwise it logs in with the window
        /// allowed.
        /// </summary>
        public async void SignInSignOutButton_Click()
        {
            try
            {
                if (LoggedIn)
                {
                    authenticationService.LogOut();
                    OnLogoutEvent();
                    // Runs before UserProfile is set to null, so the event is still attributed to
                    // the user who is leaving.
                    ToolkitSegmentWrapper.Track(userProfile, "User Logged Out",
                        SegmentHelper.With(SegmentHelper.PropertyDictWithToolkitSessionId,
                            "is_forced", false));
                    UserProfile = null;
                }
                else
                {
                    // loadFromDisk keeps its default of true, so a stored token still wins over
                    // showing the login window.
                    await Login(true);
                }

                RefreshUI();
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Error while clicking Sign-in-Sign-out button.");
            }
        }

        /// <summary>
        /// The result of TrySilentLogin is not checked. The profile copy, identify call, logged-in
        /// event and UI refresh follow it whenever it does not throw. An exception skips them all
        /// and is only logged.
        /// </summary>
        public void SilentLogin(string jwt)
        {
            try
            {
                authenticationService.TrySilentLogin(jwt);
                UserProfile = authenticationService.UserProfile;
                ToolkitSegmentWrapper.Identify(UserProfile); // this function establishes the user profile once per session
                OnLoggedInEvent();
                RefreshUI();
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Error during silent login.");
            }
        }

        /// <summary>
        /// Order: the disk token first (if loadFromDisk), then interactive login only when openApp
        /// is true. The disk path identifies the user but sends no "User Logged In" event; only the
        /// interactive path does. For example, with openApp false and no token on disk, it returns
        /// false and leaves UserProfile untouched.
        /// </summary>
        private async Task<bool> Login(bool openApp, bool loadFromDisk = true)
        {
            var isLoadedFromDisk = false;
            if (loadFromDisk)
            {
                isLoadedFromDisk = authenticationService.TryLoadJwtFromDisk();
            }

            if (isLoadedFromDisk)
            {
                UserProfile = authenticationService.UserProfile;
                ToolkitSegmentWrapper.Identify(UserProfile);
                OnLoggedInEvent();
                return true;
            }

            if (!openApp)
                return false;

            if (await authenticationService.TryInteractiveLogin())
            {
                UserProfile = authenticationService.UserProfile;
                ToolkitSegmentWrapper.Identify(UserProfile); // this function will only establish the user profile once per session
                ToolkitSegmentWrapper.Track(UserProfile, "User Logged In", SegmentHelper.PropertyDictWithToolkitSessionId);

                OnLoggedInEvent();

                return true;
            }

            // Only a failed interactive attempt clears the profile.
            UserProfile = null;
            return false;
        }

        /// <summary>
        /// Same as the button's logout branch, but it tracks is_forced true and raises no
        /// LoggedOutEvent. RefreshUI runs even when nobody was logged in.
        /// </summary>
        public void ForceLogout()
        {
            try
            {
                if (LoggedIn)
                {
                    authenticationService.LogOut();
                    logger.Information($"Forced logout.");
                    ToolkitSegmentWrapper.Track(userProfile, "User Logged Out",
                        SegmentHelper.With(SegmentHelper.PropertyDictWithToolkitSessionId,
                            "is_forced", true));
                    UserProfile = null;
                }

                RefreshUI();
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Error while logging out.");
            }
        }

        /// <summary>
        /// Logs out, waits one second, then runs the startup login with the window shown and the
        /// disk token skipped, so the user is prompted interactively. isInitialize set to true
        /// suppresses the retry message in the status bar. The ribbon is refreshed whether or not
        /// login succeeded.
        /// </summary>
        public async Task ForceLogoutAndPromptToLogin(bool isInitialize = false)
        {
            ForceLogout();
            await Task.Delay(1000);
            if (await LoadUserProfileFromJwtAndSendSegmentStartupEvent(true, false))
            {
                if (!isInitialize)
                {
                    StatusBarHelper.SafeUpdateStatusBar("Successfully Logged In, Please retry your operation...");
                }
            }
            ribbon.RefreshRibbonUI(true);
        }

        private void RefreshSignInSignOutButton()
        {
            // Image and label both switch on LoggedIn, so they must be refreshed after each state
            // change.
            ribbon.signInOutButton.Image = LoggedIn ? Resources.sign_out : Resources.sign_in;
            ribbon.signInOutButton.Label = LoggedIn ? "Sign Out" : "Sign In";
        }

        /// <summary>
        /// The null-conditional lets these be raised when no handler is attached.
        /// </summary>
        private void OnLoggedInEvent() => LoggedInEvent?.Invoke(this, EventArgs.Empty);

        private void OnLogoutEvent() => LoggedOutEvent?.Invoke(this, EventArgs.Empty);
    }
}
