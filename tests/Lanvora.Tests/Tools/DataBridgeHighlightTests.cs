/*
 * Drives DataBridgeHighlightManager against a workbook open in a real Excel instance through COM
 * interop, and checks cell fill colours after each call. A local HTTP server answers every request
 * with the tk_enable_data_bridge_highlights flag set true. The constructor points both the
 * toolkit's server URL resource and the flag client's private static endpoint at that server, so
 * the manager finds the feature on. Each test pre-colours a cell red, moves highlights through
 * selection, row and column calls, then calls CleanAllHighlights. It then checks that the red
 * returns and that cells with no earlier fill go back to no fill.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using DataBridge;
using FunctionsMapper.Constructs;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Serilog.Core;
using ToolkitUtilities.FeatureFlags;
using Xunit;

namespace Lanvora.Tests.Tools
{
    [Collection("Aspose")]
    public class DataBridgeHighlightTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-highlight-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The handler ignores the request and always answers 200 with the same single-flag JSON
        /// body.
        /// </summary>
        private readonly LocalServer flags = new LocalServer(r => Tuple.Create(200, "{\"key\":\"tk_enable_data_bridge_highlights\",\"value\":true}"));

        // The feature flags served on 127.0.0.1 (the flag client reads its address once, when first used: point it here).
        public DataBridgeHighlightTests()
        {
            Directory.CreateDirectory(folder);
            // Both addresses are set before any manager exists, since the flag client reads its
            // address only once, on first use.
            ToolkitUtilities.Properties.Resources.toolkit_server_url_base = flags.BaseUrl;
            // Reflection overwrites the client's private static endpoint field, so the value
            // persists for the rest of the process, not just this test.
            typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, flags.BaseUrl + "flags/toolkit");
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted.
            flags.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HighlightsFollowTheSelectionAndAreRemovedWithTheirCellsColoursRestored()
        {
            // The two data rows land on rows 6 and 7 under the header row 5, which the cell
            // coordinates below rely on.
            var path = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 1, 2).AddRow("z_ABCDEF1234_Cost", "Cost", 3, 4).Build(folder);
            using (var workbook = new XLWorkbook(path))
            {
                // A6 starts red so the test can see that cleaning restores an existing fill rather
                // than clearing it.
                workbook.Worksheet("Model").Cell(6, 1).Style.Fill.BackgroundColor = XLColor.Red;
                workbook.Worksheet("Model").Cell(40, 1).Value = "Notes"; // a model's length: the highlights are applied in thirds
                workbook.Save();
            }
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            excel.Workbooks.Open(path);
            var model = new global::Interop.Workbook(excel.ActiveWorkbook); // the workbook open in Excel, as the ribbon passes it
            var sheet = model.GetWorksheet("Model");
            var manager = new DataBridgeHighlightManager(model, Logger.None, "jwt");

            // Selecting Q1-2020 in column C with period row "5" and metric column "A" turns the
            // header C5 and the metric cell A6 light yellow and the data cell C7 light blue.
            manager.HighlightCurrentSelection("Model", new[] { new PeriodInformation { Period = "Q1-2020", ColumnToGenerateFunctionsIn = "C" } }.ToList(), "5", "A");
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(5, 3).InteriorColor.ToArgb());
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(6, 1).InteriorColor.ToArgb());
            Assert.Equal(Color.LightBlue.ToArgb(), sheet.GetCell(7, 3).InteriorColor.ToArgb());

            // Moving the period row to 4 clears the old header cell D5 and yellows D4 instead.
            manager.HighlightRowColumn("Model", "periodRow", "4");
            Assert.True(sheet.GetCell(5, 4).IsInteriorColorNoFill(), "D5 " + sheet.GetCell(5, 4).InteriorColor);
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(4, 4).InteriorColor.ToArgb());

            // Cleaning puts A6 back to red and returns the cells that had no fill to no fill.
            manager.CleanAllHighlights();
            Assert.Equal(Color.Red.ToArgb(), sheet.GetCell(6, 1).InteriorColor.ToArgb());
            Assert.True(sheet.GetCell(4, 4).IsInteriorColorNoFill(), "D4 " + sheet.GetCell(4, 4).InteriorColor);
            Assert.True(sheet.GetCell(7, 3).IsInteriorColorNoFill(), "C7 " + sheet.GetCell(7, 3).InteriorColor);

            // after a run's clean-up (the run refused), the next edit highlights again
            manager.HighlightRowColumn("Model", "Q1-2020", "D");
            // Moving the data column to D colours D7 blue while C7, cleaned earlier, stays
            // unfilled.
            Assert.Equal(Color.LightBlue.ToArgb(), sheet.GetCell(7, 4).InteriorColor.ToArgb());
            Assert.True(sheet.GetCell(7, 3).IsInteriorColorNoFill(), "C7 " + sheet.GetCell(7, 3).InteriorColor);
        }

        [Fact]
        public void HeaderCellsHighlightedByMovingTheDescriptionColumnLeftGetTheirColoursBack()
        {
            var path = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 1, 2).Build(folder);
            using (var workbook = new XLWorkbook(path))
            {
                workbook.Worksheet("Model").Cell(5, 1).Style.Fill.BackgroundColor = XLColor.Red;
                workbook.Save();
            }
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            excel.Workbooks.Open(path);
            var model = new global::Interop.Workbook(excel.ActiveWorkbook);
            var sheet = model.GetWorksheet("Model");
            var manager = new DataBridgeHighlightManager(model, Logger.None, "jwt");

            // A5 lies in both the period row and, after the last call, the metric column, so it is
            // highlighted through more than one path.
            manager.HighlightRowColumn("Model", "metricColumn", "B");
            manager.HighlightRowColumn("Model", "periodRow", "5");
            manager.HighlightRowColumn("Model", "metricColumn", "A");
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(5, 1).InteriorColor.ToArgb());

            manager.CleanAllHighlights();
            // Cleaning must restore A5's original red rather than the no-fill seen before it
            // became yellow, while B5, which had no fill, returns to none.
            Assert.Equal(Color.Red.ToArgb(), sheet.GetCell(5, 1).InteriorColor.ToArgb());
            Assert.True(sheet.GetCell(5, 2).IsInteriorColorNoFill(), "B5 " + sheet.GetCell(5, 2).InteriorColor);
        }
    }
}
