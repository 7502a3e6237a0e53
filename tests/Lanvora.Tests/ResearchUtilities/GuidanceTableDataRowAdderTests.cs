/*
 * Builds a model that has a Revenue row and an empty quarterly guidance table, plus a Guidance
 * sheet whose named columns hold one guidance entry for MO_Revenue. It then checks which rows
 * GuidanceTableDataRowAdder adds. A row is added only when the Guidance sheet has an entry for its
 * name and the row isn't already in the table. Each added row gives Low, High and Mid rows
 * labelled with the unit from the injected finder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Lanvora.Tests.Fixtures;
using MdsRequests.MdsUnits;
using QuavaNix;
using QuavaNix.NamesManagement;
using ResearchUtilities.GuidanceBottomTable;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class GuidanceTableDataRowAdderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-guidance-" + Guid.NewGuid().ToString("N"));

        public GuidanceTableDataRowAdderTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>Every row in millions ("mm"), without asking the market-data service.</summary>
        private class MillionsUnitsFinder : ITimeSeriesUnitsFinder
        {
            /// <summary>
            /// Ignores its arguments, so the unit never depends on the row's contents.
            /// </summary>
            public UnitMetadataForRow GetUnitDataForRow(IRange timeSeriesRow, RowNames rowNames) =>
                new UnitMetadataForRow(new UnitStringLookupsResult { UnitString = "mm" }, RowUnitDeterminationSource.DefaultUnit);
        }

        // Model rows 6..9: Revenue, then the quarterly guidance table (report date, applicable period, last row).
        private LanvoraWorkbook Open()
        {
            var builder = new ModelWorkbookBuilder()
                .AddRow("MO_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16)
                .AddRow("MO_SNA_Guidance_ReportDate_Q", "Report date")
                .AddRow("MO_SNA_Guidance_ApplicablePeriod_Q", "Applicable period")
                .AddRow("MO_SNA_Guidance_End_Q", "")
                .AddWorksheet("Guidance");
            var lanvoraWorkbook = new LanvoraWorkbook(new global::Aspose.Workbook(builder.Build(folder)));
            var workbook = lanvoraWorkbook.Workbook;
            // the most recent period's column, as a cell the name refers to
            lanvoraWorkbook.FrontPage.Worksheet.GetCell(2, 2).Value = builder.ColumnOf(builder.MostRecentPeriod);
            workbook.AddName("MO.MRFPColumnNumber", "='Front Page'!$B$2", true);
            var guidance = lanvoraWorkbook.Guidance.Worksheet;
            var columns = new[] { "GD_Item_Name", "GD_Item_FiscalPeriod", "GD_Update_Date", "GD_Guidance_Low", "GD_Guidance_High", "GD_Guidance_Mid" };
            for (var c = 0; c < columns.Length; c++)
            {
                guidance.GetCell(1, c + 1).Value = columns[c];
                var letter = XLHelper.GetColumnLetterFromNumber(c + 1);
                // Each header in row 1 also gets a name covering its whole column, for example
                // GD_Guidance_Low for column D.
                workbook.AddName(columns[c], $"=Guidance!${letter}:${letter}");
            }
            workbook.AddName("GD_Header_Column", "=Guidance!$1:$1");
            guidance.GetCell(2, 1).Value = "MO_Revenue";
            // One guidance entry, for MO_Revenue in fiscal period Q4-2021; the other columns stay
            // empty.
            guidance.GetCell(2, 2).Value = "Q4-2021";
            // The quarterly table spans model rows 7 to 9, from the report date row to the end
            // row.
            workbook.AddName("tb_Guidance_Q", "=Model!$7:$9");
            return lanvoraWorkbook;
        }

        [Fact]
        public void RowsWithGuidanceAreAddedToTheGuidanceTable()
        {
            var lanvoraWorkbook = Open();
            var adder = new GuidanceTableDataRowAdder(lanvoraWorkbook, new MillionsUnitsFinder());

            // The name appears twice in the request but is added once.
            var added = adder.Add(new List<string> { "MO_Revenue", "MO_Revenue" });

            Assert.Equal(new[] { "MO_Revenue" }, added["tb_Guidance_Q"]);
            // The result also has a key for the full-year table, although only tb_Guidance_Q is
            // defined; it stays empty.
            Assert.Empty(added["tb_Guidance_FY"]);
            var model = lanvoraWorkbook.Model.Worksheet;
            // The Low, High and Mid rows fill rows 9 to 11, where the end row stood, each labelled
            // with the metric's description and the finder's unit.
            Assert.Equal(new[] { "Low - Revenue, mm", "High - Revenue, mm", "Mid - Revenue, mm" },
                Enumerable.Range(9, 3).Select(r => model.GetCell(r, 1).Value?.ToString()));
            Assert.All(Enumerable.Range(9, 3), r => Assert.Equal("MO_Revenue", model.GetCell(r, 2).Value?.ToString()));
            // The High row's formula in the ninth period column refers to the GD_Guidance_High
            // column.
            Assert.Contains("GD_Guidance_High", model.GetCell(10, ModelWorkbookBuilder.FirstPeriodColumn + 8).Formula.ToString());
        }

        [Fact]
        public void RowsWithoutGuidanceOrAlreadyInTheTableAreNotAdded()
        {
            var lanvoraWorkbook = Open();
            var adder = new GuidanceTableDataRowAdder(lanvoraWorkbook, new MillionsUnitsFinder());
            adder.Add(new List<string> { "MO_Revenue" });

            // MO_Revenue is already in the table from the first Add, and the report date row and
            // the unknown name have no guidance entry.
            var added = adder.Add(new List<string> { "MO_Revenue", "MO_SNA_Guidance_ReportDate_Q", "MO_Nowhere" });

            Assert.Empty(added["tb_Guidance_Q"]);
        }
    }
}
