/*
 * Runs RowCategorizationTool over a whole workbook and checks the category it reports for each
 * row. CategorizeEntireWorkbook builds the workbook and stores the most recent period's column
 * number in a Front Page cell, defining MO.MRFPColumnNumber over that cell. It then gathers the
 * tool's callbacks in a dictionary keyed by worksheet row. The units finder returns no unit data
 * for any row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using QuavaNix.NamesManagement;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class RowCategorizationToolTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-rowcat-" + Guid.NewGuid().ToString("N"));

        public RowCategorizationToolTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>No unit from the market-data service.</summary>
        private class NoUnitsFinder : ITimeSeriesUnitsFinder
        {
            public UnitMetadataForRow GetUnitDataForRow(IRange timeSeriesRow, RowNames rowNames) => null;
        }

        private Dictionary<int, string> CategorizeEntireWorkbook(ModelWorkbookBuilder builder)
        {
            var lanvoraWorkbook = new LanvoraWorkbook(new global::Aspose.Workbook(builder.Build(folder)));
            // the most recent period's column, as a cell the name refers to (Meta reads the name's value)
            lanvoraWorkbook.FrontPage.Worksheet.GetCell(2, 2).Value = builder.ColumnOf(builder.MostRecentPeriod);
            // The name is an absolute reference to B2 of Front Page, the cell written just above.
            lanvoraWorkbook.Workbook.AddName("MO.MRFPColumnNumber", "='Front Page'!$B$2", true);
            var categories = new Dictionary<int, string>();
            // Dictionary.Add throws on a duplicate key, so a row that is reported twice fails the
            // test.
            var tool = new RowCategorizationTool(lanvoraWorkbook, (row, category) => categories.Add(row.Row, category), new NoUnitsFinder());

            tool.Categorize(new BuildPolicy { Type = BuildType.BuildForEntireWorkbook });
            return categories;
        }

        [Fact]
        public void RowsOfTheModelAreCategorizedByTheirValuesAndTitles()
        {
            // Rows start at worksheet row 6. Revenue's fifth value, 46, is 10+11+12+13, the sum of
            // the four before it. Cash repeats its fourth value, 8. Margin's 41.5 is the mean of
            // 40 to 43, and Empty has no values at all.
            var categories = CategorizeEntireWorkbook(new ModelWorkbookBuilder()
                .AddRow("MO_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16)
                .AddRow("MO_Cash", "Cash", 5, 6, 7, 8, 8, 9, 10, 11)
                .AddRow("MO_Margin", "Gross margin, %", 40, 41, 42, 43, 41.5)
                .AddRow("MO_Empty", "Nothing yet"));

            Assert.Equal("IsIntervalOverTimePeriod", categories[6]);
            Assert.Equal("IsPointInTimeEoP", categories[7]);
            Assert.Equal("IsPercentage", categories[8]);
            Assert.Equal("IsParentZeroOrNull", categories[9]);
        }

        [Fact]
        public void CashFlowRowsTakeTheSectionCategoryUpToTheNetChange()
        {
            // Capex repeats its fourth value just as Cash does above, yet it is expected as an
            // interval because it takes the cash-flow section's category. The net-change row at 8
            // is point in time.
            var categories = CategorizeEntireWorkbook(new ModelWorkbookBuilder()
                .AddRow("MO_Section_CashFlowStatement", "Cash Flow Statement")
                .AddRow("MO_CFS_Capex", "Capital expenditure", 5, 6, 7, 8, 8)
                .AddRow("MO_CFS_NetChange", "Net change in cash", 5, 6, 7, 8, 8));

            Assert.Equal("IsIntervalOverTimePeriod", categories[7]);
            Assert.Equal("IsPointInTimeEoP", categories[8]);
        }
    }
}
