/*
 * Hosts the login flow in a window: the constructor puts a login page, built from the given
 * authentication service, logger and application version, into the Main frame, and
 * OnLoginCompleted tells the window's owner that login has finished.
 */
using Authentication;
using Serilog;
using System;
using System.Windows;

namespace CommonWpfControls
{
    /// <summary>
    /// Interaction logic for AuthenticationWindow.xaml
    /// </summary>
    public partial class AuthenticationWindow : Window
    {
        public event EventHandler AuthCompleted;
        public static string ErrorMessage = "An unexpected error occurred. Please contact the Lanvora Support team for assistance.";

        private IAuthenticationService authenticationService;

        public AuthenticationWindow(IAuthenticationService authenticationService, ILogger logger, string applicationVersion)
        {
            this.InitializeComponent();
            this.authenticationService = authenticationService;
            Main.Content = new AuthenticationLoginPage(this.authenticationService, logger, applicationVersion);
        }

        /// <summary>
        /// Raises AuthCompleted with empty event args for any value of success.
        /// </summary>
        public void OnLoginCompleted(bool success)
        {
            AuthCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
