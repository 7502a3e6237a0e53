/*
 * Runs the updater's ribbon buttons and workbook events on models that ServicesData publishes.
 * Each test instance owns a fresh back-end and a fresh user folder; the constructor stores a user
 * preference and a flag, then points the updater's clients at that back-end, and Dispose removes
 * both. PublishedModelAndCustomCopy publishes two versions of a model, the later one with a later
 * modification time, and returns the user's edited copy of the first. A test starts the add-in,
 * waits for the log line that marks the workbook as recognised, presses a button, and then checks
 * log lines, dialogs and the files in the user folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Lanvora.Tests.Updater;
using ToolkitUtilities.FeatureFlags;
using ToolkitUtilities.WorkbookFetcher;
using Updater.VariantPreferenceFetcher;
using Xunit;

namespace Lanvora.Tests.Start
{
    /// <summary>The ribbon's model update group (Update Full Model, Cancel, Updater Settings, Remove Highlights), the
    /// staff offline update and the workbook events of the updater, on models served by the back-end stand-in.</summary>
    [Collection("Aspose")]
    public class UpdateTests : UpdaterModels, IDisposable
    {
        /// <summary>
        /// This back-end belongs to one test instance and is disposed in Dispose.
        /// </summary>
        private readonly ServicesData services = new ServicesData();

        // not under <temp>/lanvora…, which the add-in takes for its own temporary workbooks
        private readonly string userFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "user-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// This runs before each test; a test that needs a different back-end calls PointAt again,
        /// as the shipped-example test does.
        /// </summary>
        public UpdateTests()
        {
            // The preference is keyed by the e-mail that the started add-in signs in with.
            services.Write("users.json", "{\"ada@example.com\": {\"variantPreference\": {\"periodOrder\": \"CHRONOLOGICAL\", \"driversWorksheets\": \"NULL\", \"theme\": \"LANVORA\"}}}");
            services.Write("flags.json", "{\"tk_workbook_activation_notification\": true}");
            PointAt(services.BaseUrl);
        }

        // the clients read their addresses once, when first used: point them at this test's back-end
        private static void PointAt(string baseUrl)
        {
            // GetField returns null for a field that does not exist, so a renamed field fails here
            // with a NullReferenceException.
            void Point(Type type, string field, string url) => type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, url);
            Point(typeof(WpModelMetadataRepository), "BaseUrl", baseUrl + "model-workbooks");
            Point(typeof(VariantPreferenceFetcher), "BaseGraphQLUrl", baseUrl + "graphql");
            Point(typeof(FeatureFlagClient), "FeatureFlagEndpoint", baseUrl + "flags/toolkit");
        }

        /// <summary>
        /// The class lists IDisposable again, so the interface maps to this hiding method, and the
        /// base Dispose is called explicitly at the end.
        /// </summary>
        public new void Dispose()
        {
            services.Dispose();
            // The folder is deleted recursively, together with the user's model and any result
            // files a test left in it.
            Directory.Delete(userFolder, true);
            base.Dispose();
        }

        /// <summary>
        /// There are thirteen headers; Version takes as many of them as it is given values.
        /// </summary>
        private static readonly List<string> Periods = new List<string>
            { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "FY2020", "Q1-2021", "Q2-2021", "Q3-2021", "Q4-2021", "FY2021", "FY2022", "FY2023", "FY2024" };

        /// <summary>
        /// For example, the first published version has 12 values and so gets the headers Q1-2020
        /// to FY2023, while the next version has 13 and reaches FY2024.
        /// </summary>
        private ModelWorkbookBuilder Version(string version, string mrq, params object[] revenue) =>
            Model(version, mrq, Periods.Take(revenue.Length).ToList()).AddRow(Revenue, "Revenue", revenue);

        /// <summary>Publishes the model (Q3-2021.2) and its next version on the back-end; returns the user's copy of the first.</summary>
        private string PublishedModelAndCustomCopy()
        {
            // The next version changes the Q4-2021 value from 17 to 18 and the forecasts, and it
            // adds a thirteenth value.
            Publish(Build(Version("Q3-2021.2", "Q3-2021", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 17, "=SUM(H6:K6)", 70, 80)), 1);
            Publish(Build(Version("Q4-2021.1", "Q4-2021", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 18, "=SUM(H6:K6)", 75, 85, 95)), 2);
            // The user's copy keeps the first version but turns the last two values into formulas
            // on the column before each one, so an update has user cells to keep.
            var custom = Build(Version("Q3-2021.2", "Q3-2021", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 17, "=SUM(H6:K6)", "=L6*1.1", "=M6*1.1"));
            File.Move(custom, Path.Combine(userFolder, "My model.xlsx"));
            return Path.Combine(userFolder, "My model.xlsx");
        }

        private void Publish(string path, int day)
        {
            // The last-write time grows with day, so day 2 marks the newer version, and sorting by
            // that time puts the versions in publishing order.
            var published = Path.Combine(services.Root, "models", Path.GetFileName(path));
            File.Copy(path, published);
            File.SetLastWriteTimeUtc(published, new DateTime(2024, 1, day));
        }

        [Fact]
        public void UpdateFullModelFetchesTheNewestModelAndWritesTheResultBesideTheWorkbook()
        {
            var custom = PublishedModelAndCustomCopy();
            using (var started = new StartedAddIn(true, custom))
            {
                // Pressing before this log line would run against a workbook that is not yet
                // recognised.
                started.WaitForLog("is a Dravovo workbook");
                started.Press("fullModelUpdateButton");

                started.WaitForLog("Updater Completed Successfully", 60);
                var opened = started.WaitForLog("Opening file from file path");
                // The path is cut from the log line where the user folder starts, and the opened
                // result must be a real file.
                Assert.True(File.Exists(opened.Substring(opened.IndexOf(userFolder))), opened);
                // then the "update finished" popup, and no error
                Assert.Throws<TimeoutException>(() => started.WaitForLog("HandleToolkitException", 3));
            }
        }

        [Fact]
        public void UpdateFullModelOfTheShippedExampleGivesTheNextVersionWithTheUsersCellKept()
        {
            // The Examples folder is expected in the test output directory, holding a model and
            // the data for a separate server.
            var examples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples");
            // This server on a free port replaces the back-end set by the constructor, for this
            // test only.
            using (var server = new Lanvora.Services.ServicesServer(Path.Combine(examples, "Services"), ServicesData.FreePort()))
            {
                PointAt(server.BaseUrl);
                var custom = Path.Combine(userFolder, "model.xlsx");
                File.Copy(Path.Combine(examples, "model.xlsx"), custom);
                using (var started = new StartedAddIn(true, custom))
                {
                    started.WaitForLog("is a Dravovo workbook");
                    started.Press("fullModelUpdateButton");

                    started.WaitForLog("Updater Completed Successfully", 60);
                    // Exactly one result file named "model - Result …" is expected beside the
                    // copied model.
                    var model = new global::Aspose.Workbook(Directory.GetFiles(userFolder, "model - Result *").Single()).GetWorksheet("Model");
                    Assert.Equal(152d, model.GetCell(7, 9).Value); // Q2-2021 revenue restated
                    Assert.Equal("=J7+15", model.GetCell(7, 11).Formula); // Q4-2021 forecast changed
                    Assert.Equal(700d, model.GetCell(7, 13).Value); // the user's FY2022 revenue
                    Assert.DoesNotContain(started.Logs, l => l.Contains("Notification Error!"));
                }
            }
        }

        [Fact]
        public void AnUnsavedWorkbookIsNotUpdatedUnlessTheUserSavesIt()
        {
            using (var started = new StartedAddIn(true, PublishedModelAndCustomCopy()))
            {
                started.WaitForLog("is a Dravovo workbook");
                // Marking the workbook as unsaved makes the update ask whether to save first.
                started.Excel.ActiveWorkbook.Saved = false;
                started.Press("fullModelUpdateButton");

                started.WaitForDialog("Would you like to save before updating?"); // closed: the user cancels
                // A one-second wait that times out shows that the update never started.
                Assert.Throws<TimeoutException>(() => started.WaitForLog("Starting update", 1));
            }
        }

        [Fact]
        public void CancelStopsTheRunningUpdate()
        {
            var custom = PublishedModelAndCustomCopy();
            using (var started = new StartedAddIn(true, custom))
            {
                started.WaitForLog("is a Dravovo workbook");
                started.Press("fullModelUpdateButton");
                // The Cancel button becomes visible as soon as the update starts.
                Assert.True(started.Control("cancelFullModelUpdateButton").Visible);
                started.Press("cancelFullModelUpdateButton");

                started.WaitForLog("Update Cancelled");
                // Only the user's model is left in the folder, so a cancelled update writes no
                // result.
                Assert.Single(Directory.GetFiles(userFolder));
            }
        }

        [Fact]
        public void UpdaterSettingsShowsTheSettingsDialog()
        {
            using (var started = new StartedAddIn(true))
            {
                started.Press("fullModelUpdateSettingsButton");

                Assert.Contains("Preserve row groupings", started.WaitForDialog("Dravovo Updater Settings"));
            }
        }

        [Fact]
        public void RemoveHighlightsWritesACopyWithoutTheUpdatersHighlights()
        {
            var custom = PublishedModelAndCustomCopy();
            var workbook = new global::Aspose.Workbook(custom);
            // The cell K6 is given the updater's orange highlight and saved, so that Remove
            // Highlights has something to clear.
            workbook.GetWorksheet("Model").GetCell(6, 11).InteriorColor = GardaNia.ColorLibrary.LanvoraDefaultInterior.HighlightOrange;
            workbook.Save();
            using (var started = new StartedAddIn(true, custom))
            {
                started.WaitForLog("is a Dravovo workbook");
                started.Press("removeHighlightsButton");

                started.WaitForDialog("Highlights Removed");
                var result = Directory.GetFiles(userFolder, "* - Highlights Removed *").Single();
                Assert.NotEqual(GardaNia.ColorLibrary.LanvoraDefaultInterior.HighlightOrange, new global::Aspose.Workbook(result).GetWorksheet("Model").GetCell(6, 11).InteriorColor);
            }
        }

        [Fact]
        public void RemoveHighlightsWritesNothingWhenThereAreNone()
        {
            using (var started = new StartedAddIn(true, PublishedModelAndCustomCopy()))
            {
                started.WaitForLog("is a Dravovo workbook");
                started.Press("removeHighlightsButton");

                started.WaitForDialog("No Highlights to Remove");
                // The user's model is the only file, so nothing was written when there were no
                // highlights.
                Assert.Single(Directory.GetFiles(userFolder));
            }
        }

        [Fact]
        public void OfflineUpdateAsksForTheNewAndOriginalModelsAndWritesTheResult()
        {
            var custom = PublishedModelAndCustomCopy();
            // Sorted by last-write time, models[0] is the first published version and models[1] is
            // the newer one.
            var models = Directory.GetFiles(Path.Combine(services.Root, "models")).OrderBy(File.GetLastWriteTimeUtc).ToList();
            using (var started = new StartedAddIn(true, custom))
            {
                started.WaitForLog("is a Dravovo workbook");
                // the user picks the two files in the dialog (the harness would close it unanswered)
                var closer = (System.Windows.Forms.Timer)typeof(StartedAddIn).GetField("dialogCloser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(started);
                // The harness closer would close the file form unanswered, so it is paused until
                // the second OK.
                closer.Stop();
                var user = new System.Windows.Forms.Timer { Interval = 50 };
                string warning = null;
                user.Tick += (_, __) =>
                {
                    var form = System.Windows.Forms.Application.OpenForms.OfType<LandeZo.UIService.WorkbookOverrideForm>().SingleOrDefault();
                    // The boxes are looked up inside the form's first control; the first takes the
                    // new model and the second the original.
                    var boxes = form?.Controls[0].Controls.OfType<System.Windows.Forms.TextBox>().ToList();
                    // On the first tick with the form open, OK is pressed with an empty new-model
                    // box. A second timer records the text of the warning box that follows and
                    // closes it, and the form stays open for the next tick.
                    if (form != null && warning == null)
                    {
                        // first OK with no new workbook: the warning, closed as the user would; the form stays open
                        var warningCloser = new System.Windows.Forms.Timer { Interval = 50 };
                        warningCloser.Tick += (___, ____) =>
                        {
                            foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal && f != form).ToList())
                            {
                                warning = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);
                                box.Close();
                                warningCloser.Dispose();
                            }
                        };
                        warningCloser.Start();
                        // Emptying the first box is what triggers the warning about the two files.
                        boxes[0].Text = "";
                        ((System.Windows.Forms.Button)form.AcceptButton).PerformClick();
                    }
                    else if (form != null)
                    {
                        // On a later tick the timer stops itself, fills in both paths, presses OK
                        // and hands dialog closing back to the harness.
                        user.Stop();
                        boxes[0].Text = models[1];
                        boxes[1].Text = models[0];
                        ((System.Windows.Forms.Button)form.AcceptButton).PerformClick();
                        closer.Start();
                    }
                };
                user.Start();
                started.Press("staffOfflineUpdateButton");

                started.WaitForLog("Updater Completed Successfully", 60);
                // The warning is read from the message box's private msgbox_text field by the
                // timer above.
                Assert.Equal("Please choose two existing workbook files.", warning);
                var opened = started.WaitForLog("Opening file from file path");
                Assert.True(File.Exists(opened.Substring(opened.IndexOf(userFolder))), opened);
            }
        }

        [Fact]
        public void SavingRemovesTheAuditSourcesHighlightsFromTheFileAndRestoresThem()
        {
            services.Write("flags.json", "{\"tk_use_mds_sfa_url\": true}");
            // The source record is keyed by the test row's name, the period Q3-2021 and the value
            // 16.
            services.Write("sources/ABCDEF1234.json", "[{\"zName\": \"" + Revenue + "\", \"period\": \"Q3-2021\", \"modelValue\": 16, \"filingSource\": \"10-Q\", \"document\": \"10-Q.html\"}]");
            services.Write("sources/10-Q.html", "<html>Revenue 16</html>");
            SourceFileAttribution.Properties.Resources.SourceFileAttributionMdsUrl = services.BaseUrl;
            var custom = PublishedModelAndCustomCopy();
            var workbook = new global::Aspose.Workbook(custom);
            // As in ToolsTests, a section name on row 1 gives the sourced row a section, which the
            // shown text reports.
            workbook.GetWorksheet("Model").GetCell(1, 1).Value = "Operating Stats"; // the section of the sourced row
            workbook.AddName("MO_Section_OperatingStats", "=Model!$1:$1", true);
            workbook.Save();
            using (var started = new StartedAddIn(true, custom))
            {
                started.WaitForLog("Workbook initialized. Activating SFA button");
                ((Microsoft.Office.Interop.Excel.Worksheet)started.Excel.ActiveWorkbook.Worksheets["Model"]).Range["J6"].Select();
                started.Press("auditSourcesButton");
                started.WaitForLog("Audit Sources: showing the source");
                var window = System.Windows.Forms.Application.OpenForms.OfType<SourceFileAttribution.SourceFileAttributionWindow>().Single();
                // the user clicks into the window (Xvfb has no window manager to activate it)
                typeof(System.Windows.Forms.Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { EventArgs.Empty });
                // The window's only TextBox holds the source text, including the value, the
                // document and the section lines.
                var shown = window.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text;
                Assert.Contains("Revenue - Q3-2021: $16", shown);
                Assert.Contains("Document: Test Company - 10-Q" + Environment.NewLine, shown);
                Assert.Contains("Section: Operating Stats" + Environment.NewLine, shown);
                var cell = new global::Interop.Workbook(started.Excel.ActiveWorkbook).GetWorksheet("Model").GetCell(6, 10);
                // This is the cell's colour before the first save; the saved file is later
                // expected to hold the same colour.
                var colour = cell.InteriorColor;

                started.Excel.ActiveWorkbook.Save();
                // After each save the open workbook shows this colour again, while the file
                // written by the save holds the earlier colour, as the last assertion reads from
                // disk.
                Assert.Equal(System.Drawing.Color.FromArgb(254, 248, 196).ToArgb(), cell.InteriorColor.ToArgb());
                started.Excel.ActiveWorkbook.Save();

                Assert.Equal(System.Drawing.Color.FromArgb(254, 248, 196).ToArgb(), cell.InteriorColor.ToArgb());
                Assert.Equal(colour.ToArgb(), new global::Aspose.Workbook(custom).GetWorksheet("Model").GetCell(6, 10).InteriorColor.ToArgb());
            }
        }
    }
}
