/*
 * Drives the started add-in through its support and staff ribbon buttons from end to end. The
 * contact test points outgoing mail at a temporary folder through an environment variable, sends a
 * message from the contact form, and then reads back the written message and the attached
 * workbook. The staff test serves an installer and an update feed from ServicesData, waits for the
 * new-version flag, reads the change log form, and checks that Restart quits Excel.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LandeZo;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Xunit;

namespace Lanvora.Tests.Start
{
    [Collection("Aspose")]
    public class SupportTests
    {
        /// <summary>
        /// Each call gives a new, empty folder with a random name under the temp path, so the files
        /// of separate runs never meet.
        /// </summary>
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void ContactSupportSendsTheUsersMessageAndTheWorkbookToSupport()
        {
            var folder = NewFolder();
            Environment.SetEnvironmentVariable("LANVORA_MAIL_DIR", Path.Combine(folder, "mail"));
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                started.Press("contactSupportButton");
                var form = Application.OpenForms.OfType<ContactForm>().Single();
                form.AddMessage("The totals look wrong");
                form.Controls.OfType<Button>().Single().PerformClick();

                // An empty text matches any dialog, so this waits for the first dialog recorded
                // after sending, which the harness has already closed.
                started.WaitForDialog("");
                var sent = Directory.GetDirectories(Path.Combine(folder, "mail")).Single();
                Assert.Contains("The totals look wrong", File.ReadAllText(Path.Combine(sent, "message.txt")));
                Assert.True(File.Exists(Path.Combine(sent, Path.GetFileName(model))));
            }
        }

        [Fact]
        public void StaffMenuChecksForAnAddInUpdateShowsTheChangeLogAndRestartQuitsExcel()
        {
            using (var services = new ServicesData())
            using (var started = new StartedAddIn(true))
            {
                services.Write("addin/LanvoraToolkit-99.1.0.exe", "installer");
                // This setting is process-wide, so the finally block below empties it again even
                // when the wait times out.
                RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = services.BaseUrl + "addin/feed";
                try
                {
                    started.Press("staffCheckForAddinUpdatesButton");
                    started.WaitFor(() => started.Control("newVersionFlagButton").Visible, "offering the new version");
                }
                finally
                {
                    RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = "";
                }

                started.Press("staffChangeLogButton");
                var changeLog = Application.OpenForms.Cast<Form>().Single(f => f.Text.Contains("Change Log")).Controls.OfType<TextBox>().Single().Text;
                Assert.Contains("## " + typeof(RalmeVel.ToolkitRibbon).Assembly.GetName().Version, changeLog);

                started.Press("restartButton");
                Assert.True(started.Excel.HasQuit);
            }
        }
    }
}
