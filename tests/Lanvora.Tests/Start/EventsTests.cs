/*
 * Drives the add-in inside a started Excel through workbook events: opening, activating, closing,
 * editing, deleting sheets and protected view. Each test builds workbooks into the instance's
 * temporary folder and starts the add-in with them through StartedAddIn. It then waits for a log
 * line or dialog that marks the event as handled, and checks ribbon controls, workbook names or
 * dialogs. Tests that need back-end data first redirect private static endpoint fields to a
 * ServicesData server by reflection. Sharing the Aspose collection keeps these tests from running
 * in parallel with the rest of it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using ToolkitUtilities.FeatureFlags;
using ToolkitUtilities.WorkbookFetcher;
using Xunit;

namespace Lanvora.Tests.Start
{
    [Collection("Aspose")]
    public class EventsTests
    {
        /// <summary>
        /// xUnit constructs the class once per test, so each test gets its own random folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void OpeningAWorkbookRemovesTheWorksheetNamesOfACopiedWorksheet()
        {
            var path = new ModelWorkbookBuilder().AddSupplementalWorksheet("Segments", 2).Build(folder);
            using (var book = new XLWorkbook(path))
            {
                // The copy is given the same WS.* sheet-scoped names as Segments. Opening must
                // drop them from the copy while Segments keeps its own.
                var copy = book.AddWorksheet("Segments (2)");
                copy.DefinedNames.Add("WS.LanvoraName", "\"Segments\"");
                copy.DefinedNames.Add("WS.WorksheetType", "\"Supplemental\"");
                copy.DefinedNames.Add("z_Units", "'Segments (2)'!$A$6");
                book.Save();
            }
            using (var started = new StartedAddIn(true, path))
            {
                // The names are read only after this log line, because the cleanup runs as part of
                // the open handling.
                started.WaitForLog("opened and set as active workbook");
                var names = started.Excel.ActiveWorkbook.Names.Cast<Name>().Select(n => n.Name).ToList();
                // Excel lists a sheet-scoped name as Sheet!Name and quotes sheet names with
                // spaces, so the first form is the copy's name and the second is Segments'.
                Assert.DoesNotContain("'Segments (2)'!WS.LanvoraName", names);
                Assert.Contains("Segments!WS.LanvoraName", names);
            }
        }

        [Fact]
        public void OpeningAModelWithANewerVersionPublishedNotifiesTheUser()
        {
            using (var services = new ServicesData())
            {
                services.Write("flags.json", "{\"tk_workbook_activation_notification\": true}");
                // The published model is Q4-2021.1. The opened workbook uses the builder's default
                // version, which the expected text gives as Q3-2021.2.
                services.AddModel(new ModelWorkbookBuilder { ModelVersion = "Q4-2021.1" }, 2);
                // Both clients read their endpoints from private static fields, so these are set
                // before the add-in starts; the new values stay for the rest of the process.
                typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "flags/toolkit");
                typeof(WpModelMetadataRepository).GetField("BaseUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "model-workbooks");
                using (var started = new StartedAddIn(true, new ModelWorkbookBuilder().Build(folder)))
                {
                    // The balloon is filled some time after the metadata query, so the log line
                    // only says the check has begun.
                    started.WaitForLog("Query for fetching latest model metadata");
                    var notifyIcon = (System.Windows.Forms.NotifyIcon)typeof(RalmeVel.ToolkitRibbon)
                        .GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(started.Ribbon);
                    // Up to 500 rounds of 20 ms, about ten seconds. DoEvents lets queued UI work
                    // run so the balloon text can be set while the test waits.
                    for (var i = 0; i < 500 && notifyIcon.BalloonTipText == ""; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }

                    Assert.Equal("Updated Model is available!", notifyIcon.BalloonTipTitle);
                    Assert.Contains("version Q4-2021.1 is available, current Model version is Q3-2021.2", notifyIcon.BalloonTipText);
                }
            }
        }

        [Fact]
        public void ActivatingAWorkbookEnablesTheUpdaterOnlyForAModel()
        {
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true, model, Plain()))
            {
                // Per this log line, the plain workbook was checked last. While it is active, the
                // full updater is off and the data update is on.
                started.WaitForLog("plain.xlsx is NOT a Dravovo workbook");
                Assert.False(started.Control("fullModelUpdateButton").Enabled);
                Assert.True(started.Control("updateModelDataButton").Enabled);

                // The asserts follow with no wait, so the activation handler must update the
                // buttons within Activate.
                started.Excel.Workbooks[Path.GetFileName(model)].Activate();

                Assert.True(started.Control("fullModelUpdateButton").Enabled);
                Assert.False(started.Control("updateModelDataButton").Enabled);
            }
        }

        [Fact]
        public void SigningInWithAPlainWorkbookOpenDisablesTheModelTools()
        {
            // The add-in starts signed out (false), so the plain-workbook check is awaited only
            // after SignIn.
            using (new SignInService())
            using (var started = new StartedAddIn(false, Plain()))
            {
                started.SignIn();

                started.WaitForLog("plain.xlsx is NOT a Dravovo workbook");
                Assert.False(started.Control("insertPeriodsButton").Enabled);
                Assert.False(started.Control("insertTemplateMenu").Enabled);
                Assert.False(started.Control("fullModelUpdateButton").Enabled);
            }
        }

        [Fact]
        public void ClosingAWorkbookForgetsItsAuditSources()
        {
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                started.WaitForLog("Workbook initialized. Activating SFA button");
                // The manager is a private field of the ribbon, read by reflection to ask whether
                // it tracks the model.
                var manager = (SourceFileAttribution.SourceFileAttributionManager)typeof(RalmeVel.ToolkitRibbon)
                    .GetField("_sourceFileAttributionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(started.Ribbon);
                Assert.True(manager.IsWorkbookInitialized(model));

                // Close(false) closes without saving, so no save prompt can block. The close
                // handler must drop the workbook from the manager.
                started.Excel.ActiveWorkbook.Close(false);

                Assert.False(manager.IsWorkbookInitialized(model));
            }
        }

        [Fact]
        public void EditingTheUpdatingModelWarnsButNotEditingAnotherWorkbook()
        {
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true, Plain(), model))
            {
                started.Press("fullModelUpdateButton");
                // The update must have marked this model as the updating workbook before any cell
                // is edited.
                started.WaitForLog("Current updating workbook set to");

                ((Worksheet)started.Excel.Workbooks["plain.xlsx"].Worksheets["Data"]).Range["A2"].Value = "note";
                // Checked before the model edit, so any dialog here can only come from editing
                // plain.xlsx.
                Assert.Empty(started.Dialogs);
                ((Worksheet)started.Excel.ActiveWorkbook.Worksheets["Model"]).Range["A20"].Value = "note";

                Assert.Contains("changes will not be carried over", started.WaitForDialog("Model Edited During Update"));
            }
        }

        [Fact]
        public void AProtectedViewWindowDisablesTheToolsUntilEditingIsEnabled()
        {
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true))
            {
                // With no workbook open, the updater is enabled. Opening in Protected View must
                // turn it off and hide the tools group, and Edit() must restore both.
                Assert.True(started.Control("fullModelUpdateButton").Enabled);
                var window = started.Excel.ProtectedViewWindows.Open(model);

                Assert.False(started.Control("fullModelUpdateButton").Enabled);
                Assert.False(Group(started, "dravovoToolsGroup").Visible);

                window.Edit();

                Assert.True(started.Control("fullModelUpdateButton").Enabled);
                Assert.True(Group(started, "dravovoToolsGroup").Visible);
            }
        }

        [Fact]
        public void DeletingARequiredWorksheetWarns()
        {
            // Notes is an extra sheet and Model a required one. Both are deleted but one dialog is
            // expected, so only deleting the required sheet warns.
            var model = new ModelWorkbookBuilder().AddWorksheet("Notes").Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                var sheets = started.Excel.ActiveWorkbook.Worksheets;
                ((Worksheet)sheets["Notes"]).Delete();
                ((Worksheet)sheets["Model"]).Delete();

                var dialog = started.WaitForDialog("Dravovo Updater");
                Assert.Contains("Deleting this worksheet will make your model incompatible", dialog);
                Assert.Single(started.Dialogs);
            }
        }

        [Fact]
        public void DeletingAStandardSupplementalWorksheetWarns()
        {
            var model = new ModelWorkbookBuilder().AddSupplementalWorksheet("Segments", 2).Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                ((Worksheet)started.Excel.ActiveWorkbook.Worksheets["Segments"]).Delete();

                started.WaitForDialog("Deleting this worksheet will make your model incompatible");
            }
        }

        [Fact]
        public void ActivatingASheetAfterTheDeletionWarningUnprotectsTheWorkbook()
        {
            var model = new ModelWorkbookBuilder().Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                var workbook = started.Excel.ActiveWorkbook;
                // The test sets protected structure and alerts off by hand as its starting state.
                // Activating a sheet must turn protection off and alerts back on.
                workbook.Protect();
                started.Excel.DisplayAlerts = false;

                ((Worksheet)workbook.Worksheets["Model"]).Activate();

                // The cast to WorkbookClass exposes ProtectStructure.
                Assert.False(((WorkbookClass)workbook).ProtectStructure);
                Assert.True(started.Excel.DisplayAlerts);
            }
        }

        /// <summary>
        /// A one-sheet workbook without model content, always at plain.xlsx. Log lines and
        /// Workbooks["plain.xlsx"] look it up by that name, and a second call in one test
        /// overwrites it.
        /// </summary>
        private string Plain()
        {
            var path = Path.Combine(folder, "plain.xlsx");
            using (var book = new XLWorkbook())
            {
                book.AddWorksheet("Data").Cell(1, 1).Value = "plain";
                book.SaveAs(path);
            }
            return path;
        }

        /// <summary>
        /// Single throws if no group or more than one group across all tabs has the name.
        /// </summary>
        private static RibbonGroup Group(StartedAddIn started, string name) =>
            started.Ribbon.Tabs.SelectMany(t => t.Groups).Single(g => g.Name == name);
    }
}
