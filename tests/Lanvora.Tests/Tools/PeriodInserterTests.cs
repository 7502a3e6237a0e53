/*
 * Tests PeriodInserterMain, which adds periods for a target year to a model and its Summary Page.
 * Model() builds both sheets; each Summary Page cell links to the Model cell for the same period.
 * SP_ names mark the Summary Page's date row (4), header row (5) and last row (7). As the tests
 * use it, InsertPeriods takes the year for quarters first and the year for annuals second, and
 * refuses a call with neither. The assertions read period headers in column order and check that
 * each new column's formula extends its row's pattern.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Lanvora.Tests.Fixtures;
using PeriodInserterTool;
using QuavaNix;
using Serilog.Core;
using Xunit;

namespace Lanvora.Tests.Tools
{
    [Collection("Aspose")]
    public class PeriodInserterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-periods-" + Guid.NewGuid().ToString("N"));

        public PeriodInserterTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // Model: Q1-2020..FY2021 (C..L), a Growth row whose each period is the same period a year before times 1.1;
        // Summary Page: Q1-2021..FY2021 (C..G) taking the Model's values.
        private LanvoraWorkbook Model()
        {
            // The quarters of 2020 are 1 and FY2020 is 4; columns H..L (the 2021 periods) multiply
            // the column five to the left by 1.1, so Q1-2021 in H is =C6*1.1.
            var builder = new ModelWorkbookBuilder()
                .AddRow("z_ABCDEF1234_Growth", "Growth", 1, 1, 1, 1, 4, "=C6*1.1", "=D6*1.1", "=E6*1.1", "=F6*1.1", "=G6*1.1");
            var path = builder.Build(folder);
            using (var workbook = new XLWorkbook(path))
            {
                var summary = workbook.AddWorksheet("Summary Page");
                summary.Cell(6, 1).Value = "Growth";
                // Writes Periods[5..9], Q1-2021 to FY2021, into Summary columns C..G. Each is
                // linked to its Model column; for i = 0, Q1-2021 is in Model column H, giving
                // "Model!H6".
                for (var i = 0; i < 5; i++)
                {
                    summary.Cell(5, 3 + i).Value = builder.Periods[5 + i];
                    summary.Cell(6, 3 + i).FormulaA1 = "Model!" + XLHelper.GetColumnLetterFromNumber(builder.ColumnOf(builder.Periods[5 + i])) + "6";
                }
                workbook.DefinedNames.Add("SP_Common_QEndDate", "'Summary Page'!$4:$4");
                workbook.DefinedNames.Add("SP_Common_ColumnHeader", "'Summary Page'!$5:$5");
                workbook.DefinedNames.Add("SP_Section_LastRow", "'Summary Page'!$7:$7");
                workbook.Save();
            }
            return new LanvoraWorkbook(new global::Aspose.Workbook(path));
        }

        /// <summary>
        /// Returns the worksheet's period header strings in the order the column manager holds
        /// them.
        /// </summary>
        private static string[] Periods(global::QuavaNix.Construct.StandardWorksheet worksheet) =>
            worksheet.ColumnManager.PeriodHeaders.Keys.Select(p => p.PeriodString).ToArray();

        [Fact]
        public void AnnualsAreAddedToModelAndSummaryPage()
        {
            var result = new PeriodInserterMain(Model().Workbook, Logger.None, null).InsertPeriods(null, 2022);

            // Skip(9) leaves the last existing period, FY2021, followed by the inserted FY2022 on
            // both sheets.
            Assert.Equal("FY2021,FY2022", string.Join(",", Periods(result.Model).Skip(9)));
            Assert.Equal("FY2021,FY2022", string.Join(",", Periods(result.SummaryPage).Skip(4)));
            // FY2022 lands in column M and follows the row's pattern: FY2021 in L times 1.1; the
            // Summary Page's FY2022 links to that new Model column.
            Assert.Equal("=L6*1.1", result.Model.ColumnManager.GetHeaderCellByIdentifierString("FY2022").ChangeRows(6).Formula.ToString());
            Assert.Equal("=Model!M6", result.SummaryPage.ColumnManager.GetHeaderCellByIdentifierString("FY2022").ChangeRows(6).Formula.ToString());
        }

        [Fact]
        public void QuartersAreAddedBeforeTheirFiscalYear()
        {
            var result = new PeriodInserterMain(Model().Workbook, Logger.None, null).InsertPeriods(2022, null);

            // Besides the four 2022 quarters placed after FY2021, the result ends with FY2022.
            Assert.Equal(new[] { "FY2021", "Q1-2022", "Q2-2022", "Q3-2022", "Q4-2022", "FY2022" }, Periods(result.Model).Skip(9));
            // Q1-2022 repeats the pattern against Q1-2021 in H, the same period a year before.
            Assert.Equal("=H6*1.1", result.Model.ColumnManager.GetHeaderCellByIdentifierString("Q1-2022").ChangeRows(6).Formula.ToString());
        }

        [Fact]
        public void FiscalYearsAddedWithQuartersSumTheirQuarters()
        {
            var model = new ModelWorkbookBuilder().AddRow("IS_Revenue", "Revenue", 1, 1, 1, 1, "=SUM(C6:F6)", 2, 2, 2, 2, "=SUM(H6:K6)").Build(folder);
            var result = new PeriodInserterMain(new global::Aspose.Workbook(model), Logger.None, null).InsertPeriods(2023, 2023);

            // The expected range R:U implies M..Q hold the five 2022 periods and R..U the 2023
            // quarters, so FY2023 sums its own four quarters.
            Assert.Equal("=SUM(R6:U6)", result.Model.ColumnManager.GetHeaderCellByIdentifierString("FY2023").ChangeRows(6).Formula.ToString());
        }

        [Fact]
        public void NoTargetYearIsRefused()
        {
            // With neither year given, InsertPeriods throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new PeriodInserterMain(Model().Workbook, Logger.None, null).InsertPeriods(null, null));
        }
    }
}
