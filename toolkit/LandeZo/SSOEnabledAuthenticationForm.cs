/*
 * The sign-in dialog. Sign In first asks the service whether the e-mail belongs to a single
 * sign-on user, and if so only explains this in the label. Otherwise it sends the e-mail and
 * password through the AuthenticationService request and closes with OK once approved. A denial or
 * an exception leaves the dialog open with an explanation. The button stays disabled during each
 * attempt so that attempts can't overlap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Authentication;
using Authentication.GraphQLTypes;
using CommonWpfControls;
using Serilog;

namespace LandeZo
{
    /// <summary>
    /// The sign-in window: the user's e-mail and password, signed in with the sign-in service. A denied sign-in shows the
    /// service's explanation. A user whose company signs in by single sign-on (a SAML entity) is told so: the identity
    /// provider's page, which gives the token SSOEnableAuthService sends, is outside the add-in.
    /// </summary>
    public class SSOEnabledAuthenticationForm : Form
    {
        private readonly SSOEnableAuthService authService;
        private readonly ILogger logger;
        private readonly TextBox emailBox;
        private readonly TextBox passwordBox;
        private readonly Label explanationLabel;
        private readonly Button signInButton;

        public SSOEnabledAuthenticationForm(SSOEnableAuthService authService, ILogger logger, string applicationVersion)
        {
            this.authService = authService;
            this.logger = logger;

            Text = $"Sign in to Lanvora Toolkit {applicationVersion}";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = "E-mail", AutoSize = true }, 0, 0);
            emailBox = new TextBox { Name = "emailBox", Width = 260 };
            layout.Controls.Add(emailBox, 1, 0);
            layout.Controls.Add(new Label { Text = "Password", AutoSize = true }, 0, 1);
            passwordBox = new TextBox { Name = "passwordBox", Width = 260, UseSystemPasswordChar = true };
            layout.Controls.Add(passwordBox, 1, 1);
            // A zero maximum height with a 260-pixel width wraps long explanations and lets the
            // label grow downward.
            explanationLabel = new Label { AutoSize = true, MaximumSize = new Size(260, 0), ForeColor = Color.Firebrick };
            layout.Controls.Add(explanationLabel, 1, 2);

            signInButton = new Button { Name = "signInButton", Text = "Sign In" };
            signInButton.Click += SignInButton_Click;
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Right-to-left flow places Cancel, added first, at the right, with Sign In to its
            // left.
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(signInButton);
            layout.Controls.Add(buttons, 1, 3);
            Controls.Add(layout);

            // Enter runs Sign In, and Escape closes the dialog with Cancel.
            AcceptButton = signInButton;
            CancelButton = cancelButton;
        }

        private async void SignInButton_Click(object sender, EventArgs e)
        {
            // Disabled before the first await and re-enabled in finally, so every path, including
            // the early returns and exceptions, restores it.
            signInButton.Enabled = false;
            explanationLabel.Text = "";
            try
            {
                // The single sign-on check runs first, so the password is not sent for a user
                // found to sign in that way.
                var (ssoEnabled, samlEntityId) = await authService.CheckSSOEnabledForUser(emailBox.Text);
                if (ssoEnabled)
                {
                    logger.Information($"{emailBox.Text} signs in by SSO ({samlEntityId}), through the identity provider's page");
                    explanationLabel.Text = $"{emailBox.Text} signs in with your company's single sign-on ({samlEntityId}). " +
                        "Its sign-in page can't be opened here.";
                    return;
                }

                // the e-mail and password sign-in of the base (SSOEnableAuthService's own sends the identity provider's token)
                var authenticate = await ((AuthenticationService)authService).SendAuthenticationRequestAsync(emailBox.Text, passwordBox.Text);
                if (authenticate.State == AuthenticationState.Approved)
                {
                    // Setting DialogResult on a modal form closes it, and ShowDialog returns OK to
                    // the caller.
                    DialogResult = DialogResult.OK;
                    return;
                }

                logger.Information($"Sign-in denied: {authenticate.StateExplanation}");
                explanationLabel.Text = authenticate.StateExplanation;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Sign-in failed");
                // Exception details go only to the log; the user sees AuthenticationWindow's fixed
                // message instead.
                explanationLabel.Text = AuthenticationWindow.ErrorMessage;
            }
            finally
            {
                signInButton.Enabled = true;
            }
        }
    }
}
