using System;
using System.Drawing;
using System.IO;
using Colorizer;
using Colorizer.Constructs;
using Colorizer.Exceptions;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using Xunit;

namespace Lanvora.Tests.Colorizer
{
    [Collection("Aspose")]
    public class ColorizerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-colorizer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Revenue holds constants. Cost holds a link to another sheet and a formula of constants
        /// only. Profit holds a formula referring within its own sheet. The Data sheet lets
        /// "=Data!A1" resolve.
        /// </summary>
        private readonly ModelWorkbookBuilder builder = new ModelWorkbookBuilder()
            .AddWorksheet("Data")
            .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46)
            .AddRow("z_ABCDEF1234_Cost", "Cost", "=Data!A1", "=2*3")
            .AddRow("z_ABCDEF1234_Profit", "Profit", "=C6-C7");

        public ColorizerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>A model the colorizer accepts: template 7.0.0.0 and the Model's column B name.</summary>
        public static LanvoraWorkbook Open(ModelWorkbookBuilder builder, string folder, string templateVersion = "7.0.0.0")
        {
            var workbook = new global::Aspose.Workbook(builder.Build(folder));
            workbook.AddNameByRefersToValue("AA.TemplateVersion", templateVersion);
            workbook.AddName("MO_Common_Column_B", "=Model!$B:$B");
            return new LanvoraWorkbook(workbook);
        }

        private Color FontColor(LanvoraWorkbook workbook, int index, string period) =>
            workbook.Model.Worksheet.GetCell(ModelWorkbookBuilder.RowOf(index), builder.ColumnOf(period)).FontColor;

        private Color Fill(LanvoraWorkbook workbook, string period) =>
            workbook.Model.Worksheet.GetCell(ModelWorkbookBuilder.RowOf(0), builder.ColumnOf(period)).InteriorColor;

        [Fact]
        public void ClassicSchemeColoursFontsByContentAndFillsByPeriod()
        {
            var workbook = Open(builder, folder);

            var result = new ColorizerMain(workbook, ModelColorScheme.Classic).Run();

            Assert.True(result.Success);
            // Constants are blue (0,0,255), links to another sheet are green (0,128,0), and a
            // formula of constants only counts as a constant.
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), FontColor(workbook, 0, "Q1-2020").ToArgb());
            Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), FontColor(workbook, 1, "Q1-2020").ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), FontColor(workbook, 1, "Q2-2020").ToArgb());
            // A formula referring within its own sheet is black.
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), FontColor(workbook, 2, "Q1-2020").ToArgb());
            // Quarter columns are filled white and fiscal-year columns grey (217,217,217).
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), Fill(workbook, "Q1-2020").ToArgb());
            Assert.Equal(Color.FromArgb(217, 217, 217).ToArgb(), Fill(workbook, "FY2020").ToArgb());
            // The scheme is written to AA.ModelColorScheme, and a later run in the same scheme is
            // refused by this value.
            Assert.Equal("Classic", workbook.Workbook.GetValueByName("AA.ModelColorScheme"));
        }

        [Fact]
        public void WorkbookAlreadyInTheSchemeIsRefused()
        {
            var workbook = Open(builder, folder);
            new ColorizerMain(workbook, ModelColorScheme.Classic).Run();

            Assert.Throws<AlreadyInDesiredColorSchemeException>(() => new ColorizerMain(workbook, ModelColorScheme.Classic).Run());
        }

        [Fact]
        public void TemplateOlderThanSevenIsRefused()
        {
            var workbook = Open(builder, folder, "6.9.0.0");

            var e = Assert.Throws<ColorizerTemplateVersionException>(() => new ColorizerMain(workbook, ModelColorScheme.Classic).Run());
            Assert.Contains("6.9.0.0", e.Message);
        }
    }
}
