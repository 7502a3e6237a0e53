/*
 * Covers sign-in and the account display. Each sign-in test starts signed out over a
 * SignInService, which serves one example user. A correct sign-in shows the user and enables the
 * updater on a model. A wrong password and an SSO user each see an explanation and stay signed
 * out. An expired user is logged out once. The last test starts signed in and reads the My Account
 * dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanvora.Tests.Fixtures;
using ToolkitStorage.GraphQL;
using ToolkitUtilities;
using Xunit;

namespace Lanvora.Tests.Start
{
    [Collection("Aspose")]
    public class StartTests
    {
        /// <summary>
        /// Dialogs are matched by this text, as the sign-in form's errors and the renewed prompt
        /// show it.
        /// </summary>
        private const string SignInFormTitle = "Sign in to Lanvora Toolkit";

        [Fact]
        public void TheAddInStartsOnAModelAndSigningInAndOutShowsTheUser()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var model = new ModelWorkbookBuilder().AddRow("IS_Revenue", "Revenue", 100, 110).Build(folder);
            // The service is made first, so its settings are in place when the add-in loads.
            using (new SignInService())
            using (var started = new StartedAddIn(false))
            {
                Assert.Equal("Account", started.Control("accountMenu").Label);

                started.SignIn();
                // The model is opened after signing in, so the workbook check runs on its open
                // event.
                started.Excel.Workbooks.Open(model);

                started.WaitForLog("is a Dravovo workbook");
                Assert.True(started.Control("fullModelUpdateButton").Enabled);
                Assert.False(started.Control("updateModelDataButton").Enabled);
                Assert.Equal(StartedAddIn.UserName, started.Control("accountMenu").Label);
                Assert.Equal("Sign Out", started.Control("signInOutButton").Label);
                Assert.True(started.Control("staffMenu").Visible); // the user is staff

                started.Press("signInOutButton");
                // Signing out resets the account label and hides the staff menu at once, with no
                // wait.
                Assert.Equal("Account", started.Control("accountMenu").Label);
                Assert.False(started.Control("staffMenu").Visible);
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheServicesExplanationAndTheUserStaysSignedOut()
        {
            using (new SignInService())
            using (var started = new StartedAddIn(false))
            {
                started.TrySignIn("not the password");

                Assert.Contains(Lanvora.Services.SignIn.DeniedExplanation, started.WaitForDialog(SignInFormTitle));
                Assert.Equal("Account", started.Control("accountMenu").Label);
                Assert.Equal("Sign In", started.Control("signInOutButton").Label);
            }
        }

        [Fact]
        public void AnSsoUserIsToldOfTheIdentityProviderAndStaysSignedOut()
        {
            using (var signIn = new SignInService())
            using (var started = new StartedAddIn(false))
            {
                // The user record changes before the sign-in attempt, so the services answer with
                // the SSO entity id.
                signIn.Set("samlEntityId", "https://idp.example.com/saml/example-capital");
                started.TrySignIn(StartedAddIn.Password);

                Assert.Contains("single sign-on (https://idp.example.com/saml/example-capital)", started.WaitForDialog(SignInFormTitle));
                Assert.Equal("Sign In", started.Control("signInOutButton").Label);
            }
        }

        [Fact]
        public void AnExpiredUserIsSignedOutOnceAndAskedOnceToSignIn()
        {
            using (var signIn = new SignInService())
            {
                signIn.Set("expired", true);
                // Points the Search+Download getter at the service, so its query at sign-in meets
                // the expired user.
                typeof(ModelWorkbookGetter).GetField("ModelWorkbooksUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, signIn.Services.BaseUrl + "model-workbooks");
                File.Delete(WellKnownPaths.ToolkitStorageDbPath); // as first installed: Search+Download asks the back-end at sign-in
                using (var started = new StartedAddIn(false))
                {
                    started.TrySignIn(StartedAddIn.Password);

                    started.WaitForDialog(SignInFormTitle); // asked again, and the user cancels
                    // Waits a fixed three seconds, then requires exactly one forced logout and one
                    // sign-in prompt, so any repeat in that time fails the test.
                    var until = DateTime.Now.AddSeconds(3);
                    started.WaitFor(() => DateTime.Now > until, "waiting");
                    Assert.Single(started.Logs.Where(l => l == "Forced logout."));
                    Assert.Single(started.Dialogs.Where(d => d.Contains(SignInFormTitle)));
                    Assert.Equal("Sign In", started.Control("signInOutButton").Label);
                }
            }
        }

        [Fact]
        public void MyAccountShowsTheSignedInUsersDetails()
        {
            using (var started = new StartedAddIn(true))
            {
                started.Press("accountMenu");

                // Requires a dialog titled "Logged in as" that shows both the user's name and
                // e-mail.
                var dialog = started.WaitForDialog("Logged in as");
                Assert.Contains(StartedAddIn.UserName, dialog);
                Assert.Contains(StartedAddIn.Email, dialog);
            }
        }
    }
}
