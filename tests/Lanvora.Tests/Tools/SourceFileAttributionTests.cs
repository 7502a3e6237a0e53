/*
 * Tests SourceFileAttributionMain, which after Initialize matches workbook cells to stored filing
 * sources fetched by CSIN and period. The first test uses a standard model whose z_ row name
 * carries the CSIN, with a mocked DAO. There, a cell gets a source only when its row, period and
 * value all match a stored item: 11 for Q2-2020 matches, but 99 for Q3-2020 does not. The second
 * test uses a custom sheet of DRAVOVO_CD formulas. A mocked MDS client maps the formula's ticker
 * to a CSIN and its row name to a z-name, so sources can be found without a z_ row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Lanvora.Tests.Fixtures;
using Moq;
using Serilog.Core;
using SourceFileAttribution;
using ToolkitUtilities.MDS;
using ToolkitUtilities.SourceFileAttributionDao;
using Xunit;

namespace Lanvora.Tests.Tools
{
    [Collection("Aspose")]
    public class SourceFileAttributionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-sfa-" + Guid.NewGuid().ToString("N"));

        public SourceFileAttributionTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Every item shares one CSIN, z-name and filing URL with a query string; only period and
        /// value vary.
        /// </summary>
        private static SourceFileAttributionItem Item(string period, double value) => new SourceFileAttributionItem
        {
            Csin = "ABCDEF1234", ZName = "z_ABCDEF1234_Revenue", Period = period, ModelValue = value,
            ValueURL = "http://127.0.0.1/filings/10q?page=3", FilingSource = "10-Q"
        };

        [Fact]
        public async Task CellsGetTheSourcesStoredForTheirRowPeriodAndValue()
        {
            var builder = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62);
            var path = builder.Build(folder);
            var dao = new Mock<ISourceFileAttributionDao>();
            // Moq gives later setups precedence for matching arguments, so every other CSIN and
            // period returns an empty list while the two below return one item each.
            dao.Setup(d => d.GetAllByCsinAndPeriod(It.IsAny<string>(), It.IsAny<string>())).ReturnsAsync(new List<SourceFileAttributionItem>());
            dao.Setup(d => d.GetAllByCsinAndPeriod("ABCDEF1234", "Q2-2020")).ReturnsAsync(new List<SourceFileAttributionItem> { Item("Q2-2020", 11) });
            dao.Setup(d => d.GetAllByCsinAndPeriod("ABCDEF1234", "Q3-2020")).ReturnsAsync(new List<SourceFileAttributionItem> { Item("Q3-2020", 99) });
            var workbook = new global::Aspose.Workbook(path);
            var sfa = new SourceFileAttributionMain(Logger.None, dao.Object, null);

            await sfa.Initialize(workbook, null, path, false);

            var model = workbook.GetWorksheet("Model");
            var found = sfa.CheckIfCellHasDataSource(model.GetCell(6, builder.ColumnOf("Q2-2020")));
            Assert.Equal(DataSourceCheckResult.Success, found.dataSourceCheckResult);
            // The source is fetched by the identifier the cell check returned, so the check has to
            // run first.
            var source = sfa.GetDataSourceFromCache(found.dataSourceIdentifier);
            Assert.Equal("Revenue", source.MetricName);
            // The stored URL's query string, "?page=3", is not part of the filing URL returned.
            Assert.Equal("http://127.0.0.1/filings/10q", source.FilingURL);
            Assert.Equal(DataSourceCheckResult.Failed_NoDataSource, sfa.CheckIfCellHasDataSource(model.GetCell(6, builder.ColumnOf("Q3-2020"))).dataSourceCheckResult);
            // Q4-2021 has no stored items and is expected to be reported as an invalid period, not
            // as a missing source.
            Assert.Equal(DataSourceCheckResult.Failed_InvalidPeriod, sfa.CheckIfCellHasDataSource(model.GetCell(6, builder.ColumnOf("Q4-2021"))).dataSourceCheckResult);
            // Column A does not hold a numeric value, so it is rejected before any lookup.
            Assert.Equal(DataSourceCheckResult.Failed_NotNumericValue, sfa.CheckIfCellHasDataSource(model.GetCell(6, 1)).dataSourceCheckResult);
        }

        [Fact]
        public async Task DravovoFormulasGetTheirSourcesWhenAnotherFormulaUsesARowNameWithoutMapping()
        {
            var path = Path.Combine(folder, "Custom.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Financials");
                sheet.Cell(2, 2).FormulaA1 = "_xldudf_DRAVOVO_CD(\"ABC_US\", \"\", \"Q2-2020\", \"Revenue\", \"1\")";
                sheet.Cell(3, 2).FormulaA1 = "_xldudf_DRAVOVO_CD(\"ABC_US\", \"\", \"Q2-2020\", \"Headcount\", \"1\")"; // no mapping
                workbook.SaveAs(path);
            }
            var mds = new Mock<IMDSClient>();
            // The single company's ticker ABC_US matches the formulas' first argument and leads to
            // CSIN ABCDEF1234 through its latest model.
            mds.Setup(m => m.GetAllCompaniesEquityModelSeries()).ReturnsAsync(new List<EquityModelSeries> { new EquityModelSeries
            {
                Company = new CompanyInfo { Name = "Abc Inc", Tickers = new Tickers { Lanvora = "ABC_US" } },
                LatestEquityModel = new EquityModelInfo { SeriesCsin = new SeriesCsin { Csin = "ABCDEF1234" }, ModelVersion = new ModelVersionInfo { Name = "Q3-2021.2" } }
            } });
            // Only "Revenue" maps to the z-name whose stored item the DAO returns; "Headcount" has
            // no mapping.
            mds.Setup(m => m.GetNameMappings("ABCDEF1234")).ReturnsAsync(new List<NamesMapping>
            {
                new NamesMapping { Names = new List<string> { "Revenue", "z_ABCDEF1234_Revenue" }, Description = "Revenue" }
            });
            var dao = new Mock<ISourceFileAttributionDao>();
            dao.Setup(d => d.GetAllByCsinAndPeriod("ABCDEF1234", "Q2-2020")).ReturnsAsync(new List<SourceFileAttributionItem> { Item("Q2-2020", 11) });
            var sfa = new SourceFileAttributionMain(Logger.None, dao.Object, mds.Object);

            // Unlike the model test, this run passes the MDS client and a true last argument.
            await sfa.Initialize(new global::Aspose.Workbook(path), null, path, true);

            Assert.True(sfa.WorkbookHasSources);
            // Only the Revenue formula yields a source; the unmapped Headcount formula neither
            // adds one nor stops the Revenue lookup.
            var source = Assert.Single(sfa.GetAllDataSources());
            Assert.Equal(("Revenue", "Q2-2020"), (source.MetricName, source.Period));
        }
    }
}
