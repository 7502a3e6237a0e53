using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DataBridge;
using FunctionsMapper.Constructs;
using Lanvora.Tests.Fixtures;
using Serilog.Core;
using ToolkitUtilities.FeatureFlags;
using Xunit;

namespace Lanvora.Tests.Tools
{
    public class DataBridgeHighlightTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-highlight-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener flags = new HttpListener();

        // The feature flags are served on 127.0.0.1, at the address the flag client read from its settings when first used.
        public DataBridgeHighlightTests()
        {
            Directory.CreateDirectory(folder);
            ToolkitUtilities.Properties.Resources.toolkit_server_url_base = "http://127.0.0.1:" + FreePort() + "/";
            var endpoint = (string)typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            flags.Prefixes.Add(endpoint.Substring(0, endpoint.IndexOf("/flags/", StringComparison.Ordinal) + 1));
            flags.Start();
            Task.Run(async () =>
            {
                while (flags.IsListening)
                {
                    var context = await flags.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("{\"key\":\"tk_enable_data_bridge_highlights\",\"value\":true}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            flags.Close();
            Directory.Delete(folder, true);
        }

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void HighlightsFollowTheSelectionAndAreRemovedWithTheirCellsColoursRestored()
        {
            var path = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 1, 2).AddRow("z_ABCDEF1234_Cost", "Cost", 3, 4).Build(folder);
            using (var workbook = new XLWorkbook(path))
            {
                workbook.Worksheet("Model").Cell(6, 1).Style.Fill.BackgroundColor = XLColor.Red;
                workbook.Worksheet("Model").Cell(40, 1).Value = "Notes"; // a model's length: the highlights are applied in thirds
                workbook.Save();
            }
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            excel.Workbooks.Open(path);
            var model = new global::Interop.Workbook(excel.ActiveWorkbook); // the workbook open in Excel, as the ribbon passes it
            var sheet = model.GetWorksheet("Model");
            var manager = new DataBridgeHighlightManager(model, Logger.None, "jwt");

            manager.HighlightCurrentSelection("Model", new[] { new PeriodInformation { Period = "Q1-2020", ColumnToGenerateFunctionsIn = "C" } }.ToList(), "5", "A");
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(5, 3).InteriorColor.ToArgb());
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(6, 1).InteriorColor.ToArgb());
            Assert.Equal(Color.LightBlue.ToArgb(), sheet.GetCell(7, 3).InteriorColor.ToArgb());

            manager.HighlightRowColumn("Model", "periodRow", "4");
            Assert.True(sheet.GetCell(5, 4).IsInteriorColorNoFill(), "D5 " + sheet.GetCell(5, 4).InteriorColor);
            Assert.Equal(Color.LightYellow.ToArgb(), sheet.GetCell(4, 4).InteriorColor.ToArgb());

            manager.CleanAllHighlights();
            Assert.Equal(Color.Red.ToArgb(), sheet.GetCell(6, 1).InteriorColor.ToArgb());
            Assert.True(sheet.GetCell(4, 4).IsInteriorColorNoFill(), "D4 " + sheet.GetCell(4, 4).InteriorColor);
            Assert.True(sheet.GetCell(7, 3).IsInteriorColorNoFill(), "C7 " + sheet.GetCell(7, 3).InteriorColor);
        }
    }
}
