/*
 * Builds the sign-in page in code: an e-mail box, a password box, a line for messages and a Sign
 * In button. A click sends the credentials through the authentication service, which stores an
 * approved token itself. On approval the page tells its hosting AuthenticationWindow; a denial
 * shows the service's explanation, and any exception shows the window's generic error message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Authentication;
using Authentication.GraphQLTypes;
using Serilog;

namespace CommonWpfControls
{
    /// <summary>
    /// The page of the sign-in window (AuthenticationWindow): the user's e-mail and password. An approved sign-in tells
    /// the window (OnLoginCompleted); a denied one shows the sign-in service's explanation.
    /// </summary>
    public class AuthenticationLoginPage : Page
    {
        private readonly IAuthenticationService authenticationService;
        private readonly ILogger logger;
        private readonly TextBox emailBox = new TextBox();
        private readonly PasswordBox passwordBox = new PasswordBox();
        private readonly TextBlock explanationText = new TextBlock();

        public AuthenticationLoginPage(IAuthenticationService authenticationService, ILogger logger, string applicationVersion)
        {
            this.authenticationService = authenticationService;
            this.logger = logger;
            Title = $"Sign in to Lanvora Toolkit {applicationVersion}";

            var signInButton = new Button { Content = "Sign In" };
            signInButton.Click += SignInButton_Click;
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "E-mail" });
            panel.Children.Add(emailBox);
            panel.Children.Add(new TextBlock { Text = "Password" });
            panel.Children.Add(passwordBox);
            panel.Children.Add(explanationText);
            panel.Children.Add(signInButton);
            Content = panel;
        }

        /// <summary>
        /// Being async void, this handler cannot pass failures back to its caller, so the try/catch
        /// must handle every exception here.
        /// </summary>
        private async void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var authenticate = await authenticationService.SendAuthenticationRequestAsync(emailBox.Text, passwordBox.Password);
                if (authenticate.State == AuthenticationState.Approved)
                {
                    (Window.GetWindow(this) as AuthenticationWindow)?.OnLoginCompleted(true);
                    return;
                }

                // A denial is a normal answer, not an exception; the service leaves the stored
                // token unchanged.
                logger.Information($"Sign-in denied: {authenticate.StateExplanation}");
                explanationText.Text = authenticate.StateExplanation;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Sign-in failed");
                // Request failures the service rethrows end up here too; the user sees the generic
                // message rather than the exception's text.
                explanationText.Text = AuthenticationWindow.ErrorMessage;
            }
        }
    }
}
