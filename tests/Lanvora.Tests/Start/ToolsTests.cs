/*
 * Runs the ribbon's Data Bridge, Insert Periods, template and source-lookup tools on workbooks
 * written with ClosedXML or the Aspose wrapper. PointAt redirects the add-in's back-end addresses
 * in two ways: it swaps ConfigurationManager's internal configuration system for a wrapper that
 * adds one appSetting, and it writes private static URL fields through reflection. Dispose puts
 * back only the configuration system captured when the test instance was made. The helpers write
 * user workbooks, wait for a pane to finish loading, and answer Yes to the next question box by
 * pausing the harness's dialog closer.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using DataBridge;
using DropInTemplateTool.DropInTemplateFetcher;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json.Linq;
using ToolkitUtilities.FeatureFlags;
using ToolkitUtilities.WorkbookFetcher;
using Xunit;

namespace Lanvora.Tests.Start
{
    // The ribbon's tools (Data Bridge, Insert Periods, templates, Audit Sources) through the started add-in, against
    // the stand-in back-end on 127.0.0.1.
    [Collection("Aspose")]
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// These are the seven headers that CustomModel writes into row 1 from column B onwards.
        /// Q3-2021 sits at index 6, so it lands in column 2 + 6 = 8, which is H.
        /// </summary>
        private static readonly string[] Periods = { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "Q1-2021", "Q2-2021", "Q3-2021" };

        /// <summary>
        /// This is the private static field in which ConfigurationManager keeps its active
        /// configuration system; reflection on it lets a test swap the whole system and restore it
        /// afterwards.
        /// </summary>
        private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The configuration is captured when the instance is built, before any PointAt call. xUnit
        /// builds one instance per test, so each test restores the configuration it started with.
        /// </summary>
        private readonly IInternalConfigSystem configuration = (IInternalConfigSystem)ConfigSystem.GetValue(null);

        /// <summary>
        /// Only the configuration system is restored here; the static URL fields set by PointAt
        /// keep the last test's values until another PointAt overwrites them.
        /// </summary>
        public void Dispose() => ConfigSystem.SetValue(null, configuration);

        // Points the add-in's back-end addresses (settings read when a client is made, or once) at the services
        private void PointAt(ServicesData services)
        {
            // The wrapper always wraps the captured original and never the current system, so a
            // second PointAt replaces the first wrapper instead of nesting inside it.
            ConfigSystem.SetValue(null, new ServicesSettings(configuration, services.BaseUrl));
            // These clients keep their addresses in private static fields, so the fields are
            // written directly: the base URL plus a fixed path for each service.
            typeof(WpModelMetadataRepository).GetField("BaseUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "model-workbooks");
            typeof(WpDropInTemplateFetcher).GetField("DropInTemplatesUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "drop-in-templates");
            typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "flags/toolkit");
        }

        // The configuration in place, with the market-data service's address at the services (Mono's ConfigurationManager asks it)
        private class ServicesSettings : IInternalConfigSystem
        {
            /// <summary>
            /// This is the wrapped configuration; every section except appSettings is passed to it
            /// unchanged.
            /// </summary>
            private readonly IInternalConfigSystem inner;
            private readonly string baseUrl;

            public ServicesSettings(IInternalConfigSystem inner, string baseUrl) => (this.inner, this.baseUrl) = (inner, baseUrl);

            public bool SupportsUserConfig => inner.SupportsUserConfig;

            /// <summary>
            /// appSettings is answered with a copy of the inner collection, or of an empty one when
            /// the inner one is null, with mds_api_url set to baseUrl + "api/". Because it is a
            /// copy, the inner configuration is never changed.
            /// </summary>
            public object GetSection(string configKey) => configKey != "appSettings" ? inner.GetSection(configKey)
                : new NameValueCollection((NameValueCollection)inner.GetSection(configKey) ?? new NameValueCollection()) { ["mds_api_url"] = baseUrl + "api/" };

            public void RefreshConfig(string sectionName) => inner.RefreshConfig(sectionName);
        }

        // A user's folder: not under <temp>/lanvora…, which the add-in takes for its own temporary workbooks
        private static string UserFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "user-" + Path.GetRandomFileName())).FullName;

        // A custom model: TEST_US and periods in row 1, descriptions in column A, Q3-2021 (column H) to fill
        private static string CustomModel(string title = "TEST_US ($ in millions)")
        {
            // Each call makes a new folder, so the fixed file name Custom.xlsx never collides
            // between tests.
            var path = Path.Combine(UserFolder(), "Custom.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Financials");
                // The default title carries the ticker TEST_US. The first Data Bridge test passes
                // a title without one, so that the user has to pick the company.
                sheet.Cell(1, 1).Value = title;
                for (var i = 0; i < Periods.Length; i++)
                {
                    sheet.Cell(1, 2 + i).Value = Periods[i];
                }
                sheet.Cell(2, 1).Value = "Revenue";
                sheet.Cell(3, 1).Value = "Headcount";
                // Six values per row are written to columns 2 to 7 (B to G), which leaves H, the
                // Q3-2021 column, empty for Data Bridge to fill.
                for (var c = 0; c < 6; c++)
                {
                    sheet.Cell(2, 2 + c).Value = 10 + c;
                    sheet.Cell(3, 2 + c).Value = 301 + c;
                }
                workbook.SaveAs(path);
            }
            return path;
        }

        /// <summary>
        /// The served model is found through its ticker metadata; the flags turn on Data Bridge and
        /// its cell highlights, and the open workbook's title names no ticker.
        /// </summary>
        [Fact]
        public void DataBridgeWindowHighlightsTheInputsAndRunsThemAsEditedForThePickedCompany()
        {
            using (var services = new ServicesData())
            {
                services.AddModel(new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue, mm", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62), 1,
                    new JObject { ["ticker"] = "TEST_US", ["tickers"] = new JObject { ["Lanvora"] = "TEST_US" } });
                services.Write("flags.json", "{\"tk_enable_data_bridge\": true, \"tk_enable_data_bridge_highlights\": true}");
                PointAt(services);
                using (var started = new StartedAddIn(true, CustomModel("($ in millions)")))
                {
                    started.Press("updateModelDataButton");
                    var window = Application.OpenForms.OfType<DataBridgeWindow>().Single();
                    // The inputs sit in the window's only TableLayoutPanel; Single fails if the
                    // layout ever holds more than one.
                    var inputs = window.Controls.OfType<TableLayoutPanel>().Single().Controls;
                    var sheet = new global::Interop.Workbook(started.Excel.ActiveWorkbook).GetWorksheet("Financials");
                    // Once this log line has appeared, the Q3-2021 header H1 and the metric cell
                    // A2 are expected to be light yellow.
                    started.WaitForLog("Highlight metricColumn A in worksheet Financials");
                    Assert.Equal(System.Drawing.Color.LightYellow.ToArgb(), sheet.GetCell(1, 8).InteriorColor.ToArgb());
                    Assert.Equal(System.Drawing.Color.LightYellow.ToArgb(), sheet.GetCell(2, 1).InteriorColor.ToArgb());

                    // the workbook names no ticker: the user picks the company, and places its most recent period in G, then H
                    var companies = inputs.OfType<ComboBox>().Single();
                    // The list of companies fills in asynchronously from the service, so the test
                    // pumps messages until it has items.
                    started.WaitFor(() => companies.Items.Count > 0, "the covered companies");
                    companies.SelectedIndex = 0;
                    // WinForms raises SelectionChangeCommitted only on a change made by the user
                    // and not on one made by setting SelectedIndex, so the protected raiser is
                    // invoked through reflection.
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(companies, new object[] { EventArgs.Empty });
                    started.WaitFor(() => inputs.OfType<Label>().Any(l => l.Text == "Q3-2021 in:"), "the company's most recent period");
                    // The last TextBox in the panel is taken to be the Q3-2021 column input that
                    // appears after the company is picked.
                    var q3 = inputs.OfType<TextBox>().Last();
                    var run = window.Controls.OfType<Button>().Single(b => b.Text == "Run");
                    void Enter(string column)
                    {
                        // The text is set between two focus changes, so the box gains focus and
                        // then loses it, as it does when a user edits it.
                        q3.Focus();
                        q3.Text = column;
                        run.Focus(); // the user leaves the input
                    }
                    // Lower-case column letters are accepted. Entering g highlights G2 light blue;
                    // entering h then clears G2 and highlights H2.
                    Enter("g");
                    started.WaitForLog("Highlight Q3-2021 g in worksheet Financials");
                    Assert.Equal(System.Drawing.Color.LightBlue.ToArgb(), sheet.GetCell(2, 7).InteriorColor.ToArgb());
                    Enter("h");
                    started.WaitForLog("Highlight Q3-2021 h in worksheet Financials");
                    Assert.True(sheet.GetCell(2, 7).IsInteriorColorNoFill());
                    Assert.Equal(System.Drawing.Color.LightBlue.ToArgb(), sheet.GetCell(2, 8).InteriorColor.ToArgb());
                    run.PerformClick();

                    started.WaitForLog("[Data Bridge] Updated");
                    // H2 gets a formula that names the picked ticker and the served row's name and
                    // refers to the header H$1. Headcount in row 3 has no served row, so it gets
                    // no formula and no fill, and the highlights are cleared once the run is done.
                    Assert.Equal("=_xldudf_DRAVOVO_CD(\"TEST_US\", \"z_ABCDEF1234_Revenue\", H$1,, 1000000)", sheet.GetCell(2, 8).Formula);
                    Assert.False(sheet.GetCell(3, 8).HasFormula);
                    Assert.True(sheet.GetCell(3, 8).IsInteriorColorNoFill());
                    Assert.True(sheet.GetCell(1, 8).IsInteriorColorNoFill());
                    Assert.True(window.IsDisposed);
                }
            }
        }

        /// <summary>
        /// With no flags file and no served model, Run must show a dialog, keep the window open and
        /// enable the ribbon button again.
        /// </summary>
        [Fact]
        public void DataBridgeRunOnACompanyWithoutAServedModelSaysSoAndKeepsTheWindow()
        {
            using (var services = new ServicesData())
            {
                PointAt(services);
                using (var started = new StartedAddIn(true, CustomModel()))
                {
                    started.Press("updateModelDataButton");
                    var window = Application.OpenForms.OfType<DataBridgeWindow>().Single();
                    window.Controls.OfType<Button>().Single(b => b.Text == "Run").PerformClick();

                    started.WaitForDialog("No Lanvora model was found");
                    Assert.False(window.IsDisposed);
                    Assert.True(started.Control("updateModelDataButton").Enabled);
                }
            }
        }

        /// <summary>
        /// This wait has no time limit: it pumps messages and returns only once the control is
        /// enabled.
        /// </summary>
        private static void WhileLoading(Control control)
        {
            while (!control.Enabled)
            {
                Application.DoEvents();
            }
        }

        [Fact]
        public void InsertPeriodsAddsTheFiscalYearToACopyOfTheModelFromTheTaskPane()
        {
            var folder = UserFolder();
            // The row has ten period values, and the model is written into a user folder, where
            // the copy with inserted periods is expected to appear as well.
            var model = new ModelWorkbookBuilder().AddRow("IS_Revenue", "Revenue", 1, 1, 1, 1, 4, 2, 2, 2, 2, 8).Build(folder);
            using (var started = new StartedAddIn(true, model))
            {
                started.WaitForLog("has been successfully activated");
                started.Press("insertPeriodsButton");
                // The task pane is shown in a visible form with this title; there can be other,
                // hidden forms with the same title.
                var window = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Dravovo" && f.Visible); // the pane, as the user sees it
                var pane = ((RalmeVel.PeriodInserterUserControlHost)window.Controls[0]).UserControl;
                // The pane is disabled while it loads and again while it inserts periods, hence
                // the two waits.
                WhileLoading(pane);

                pane.Controls.OfType<Button>().Single(b => b.Text == "Add Periods").PerformClick();

                WhileLoading(pane);
                started.WaitForLog("Succesfully Completed Period Insertion");
                // The result is a new file beside the model, whose name contains " - Periods
                // Inserted ".
                var result = Directory.GetFiles(folder, "* - Periods Inserted *").Single();
                using (var workbook = new XLWorkbook(result))
                {
                    // The new fiscal-year header is expected in the column ten past the first
                    // period column, which comes after the row's ten values.
                    Assert.Equal("FY2022", workbook.Worksheet("Model").Cell(ModelWorkbookBuilder.HeaderRow, ModelWorkbookBuilder.FirstPeriodColumn + 10).GetString());
                }
            }
        }

        // Answers Yes to the next question box, as the user would (the harness closes dialogs unanswered)
        private static void AnswerYes(StartedAddIn started)
        {
            // The harness timer is stopped, because otherwise it would close the question box
            // before a button could be pressed.
            var closer = (Timer)typeof(StartedAddIn).GetField("dialogCloser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(started);
            closer.Stop();
            var user = new Timer { Interval = 50 };
            user.Tick += (_, __) =>
            {
                // The first button labelled Yes among the direct controls of any modal form is
                // taken.
                var yes = Application.OpenForms.Cast<Form>().Where(f => f.Modal).SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Contains("Yes"));
                if (yes != null)
                {
                    // Until a Yes button appears, the harness closer stays stopped. After the
                    // click it is restarted, so that later dialogs, such as the confirmation, are
                    // recorded and closed again.
                    user.Stop();
                    yes.PerformClick();
                    closer.Start();
                }
            };
            user.Start();
        }

        [Fact]
        public void MyTemplatesListsTheUsersTemplateAndInsertsItsWorksheetIntoTheModel()
        {
            using (var services = new ServicesData())
            {
                // The JSON file beside the template describes it to the fetcher; isCustom places
                // it in the custom submenu.
                services.Write("templates/Segments.xlsx.json", "{\"name\": \"My segment\", \"isCustom\": true, \"reportingFrequency\": \"QQFY,QFY,Q\", \"periodOrder\": \"CHRONOLOGICAL\"}");
                services.Write("flags.json", "{\"tk_dropin_templates_insert_all_at_once\": true}");
                using (var template = new XLWorkbook())
                {
                    template.AddWorksheet("Segments").Cell(1, 1).Value = "Segment revenue";
                    template.SaveAs(Path.Combine(services.Root, "templates", "Segments.xlsx"));
                }
                PointAt(services);
                using (var started = new StartedAddIn(true, new ModelWorkbookBuilder().Build(UserFolder())))
                {
                    // The template metadata must be fetched before the menu is opened, or the
                    // custom submenu would be empty.
                    started.WaitForLog("Fetched drop-in template metadatas");
                    ((RibbonMenu)started.Control("insertTemplateMenu")).Open();
                    var myTemplate = ((RibbonMenu)started.Control("insertCustomTemplateSubMenu")).Items.Single();
                    Assert.Equal("My segment", myTemplate.Label);

                    AnswerYes(started);
                    myTemplate.PerformClick();

                    started.WaitForDialog("My segment template was added to the workbook");
                    Assert.Equal("Segment revenue", new global::Interop.Workbook(started.Excel.ActiveWorkbook).GetWorksheet("Segments").GetCell(1, 1).Value);
                    // the downloaded template is a temporary workbook: its activation (the all-at-once copy returns to the model
                    // with events off) leaves the menu enabled for a second insert
                    Assert.True(started.Control("insertTemplateMenu").Enabled);

                    // inserted again, the copy takes a free name
                    AnswerYes(started);
                    myTemplate.PerformClick();
                    // Dialogs keeps every recorded dialog, so the second insert is recognised by a
                    // count of two matches.
                    started.WaitFor(() => started.Dialogs.Count(d => d.Contains("My segment template was added")) == 2, "inserted twice");
                    // The second copy of the worksheet is given the name Segments (1), because
                    // Segments is already taken.
                    Assert.Equal("Segment revenue", new global::Interop.Workbook(started.Excel.ActiveWorkbook).GetWorksheet("Segments (1)").GetCell(1, 1).Value);
                }
            }
        }

        [Fact]
        public void RightClickOnASourcedCellOffersItsSourceReferenceToCopy()
        {
            using (var services = new ServicesData())
            {
                services.Write("flags.json", "{\"tk_use_mds_sfa_url\": true}");
                // The source record names the row, the period Q3-2021, the value 16 and the filing
                // document that is served next to it.
                services.Write("sources/ABCDEF1234.json", "[{\"zName\": \"z_ABCDEF1234_Revenue\", \"period\": \"Q3-2021\", \"modelValue\": 16, \"filingSource\": \"10-Q\", \"document\": \"10-Q.html\"}]");
                services.Write("sources/10-Q.html", "<html>Revenue 16</html>");
                SourceFileAttribution.Properties.Resources.SourceFileAttributionMdsUrl = services.BaseUrl;
                PointAt(services);
                var model = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62).Build(UserFolder());
                // A1 is given a section title and the name MO_Section_OperatingStats covering row
                // 1, so the sourced row belongs to that section.
                var workbook = new global::Aspose.Workbook(model);
                workbook.GetWorksheet("Model").GetCell(1, 1).Value = "Operating Stats";
                workbook.AddName("MO_Section_OperatingStats", "=Model!$1:$1", true);
                workbook.Save();
                using (var started = new StartedAddIn(true, model))
                {
                    started.WaitForLog("Workbook initialized. Activating SFA button");
                    // If the row's values start in column C, J6 holds 16, the eighth value, which
                    // is the modelValue of the Q3-2021 source record.
                    started.Excel.RightClick(((Microsoft.Office.Interop.Excel.Worksheet)started.Excel.ActiveWorkbook.Worksheets["Model"]).Range["J6"]);

                    var menu = (Microsoft.Office.Core.CommandBarPopup)started.Excel.CommandBars["Cell"].FindControl(Tag: "SFAMenu");
                    // The tooltip becomes the failure message, which shows why the menu is
                    // disabled.
                    Assert.True(menu.Enabled, menu.TooltipText);
                    ((Microsoft.Office.Core.CommandBarButton)menu.Controls[2]).Execute();
                    // The copied source reference is expected to contain the filing type from the
                    // source record.
                    Assert.Contains("10-Q", Clipboard.GetText());
                }
            }
        }
    }
}
