using System;
using System.IO;
using System.Linq;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Exceptions;
using Xunit;

namespace Lanvora.Tests.QuavaNix
{
    [Collection("Aspose")]
    public class LanvoraWorkbookTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-quavanix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Revenue is row 6, Cost row 7 and Profit row 8. Each test gets a fresh builder, so the
        /// tests that add a worksheet or remove a name do not affect the others.
        /// </summary>
        private readonly ModelWorkbookBuilder builder = new ModelWorkbookBuilder()
            .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62)
            .AddRow("z_ABCDEF1234_Cost", "Cost", 5, 5, 6, 6, 22, 7, 7, 8, 8, 30)
            .AddRow("MO_Profit", "Profit");

        public LanvoraWorkbookTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // LanvoraWorkbook.ParseFormula/TranslateFormula check cell.Workbook.Equals(Workbook): Aspose.Workbook has no Equals yet
        // (Interop.Workbook compares its Self); unskip when it has.

        private LanvoraWorkbook Open() => new LanvoraWorkbook(new global::Aspose.Workbook(builder.Build(folder)));

        [Fact]
        public void ReportsMetaStandardWorksheetsAndPeriods()
        {
            var workbook = Open();

            Assert.Equal("ABCDEF1234", workbook.Meta.Csin);
            Assert.Equal("Q3-2021.2", workbook.Meta.ModelVersion);
            // A freshly built workbook holds only these two standard worksheets.
            Assert.Equal(new[] { "Front Page", "Model" }, workbook.GetExistingLanvoraWorksheets().Select(w => w.Name));
            Assert.Equal(builder.Periods, workbook.Model.ColumnManager.PeriodHeaders.Keys.Select(p => p.PeriodString));
            Assert.Equal(PeriodLayout.QFY, workbook.Model.ColumnManager.PeriodLayout);
        }

        [Fact]
        public void ColumnManagerFindsPeriodsAndTheirColumns()
        {
            var columnManager = Open().Model.ColumnManager;

            Assert.Equal(builder.ColumnOf("Q2-2021"), columnManager.GetHeaderCellByIdentifierString("Q2-2021").Column);
            Assert.Equal("FY2020", columnManager.GetPeriodByColumnNumber(builder.ColumnOf("FY2020")).PeriodString);
            // Q3-2021 is the most recent period, and the forecast and assumption checks below are
            // measured from it.
            Assert.Equal("Q3-2021", columnManager.MostRecentPeriod.PeriodString);
            Assert.Equal(new[] { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020" }, columnManager.GetPeriodByIdentifierString("FY2020").SubPeriods.Select(p => p.PeriodString));
        }

        [Fact]
        public void LastTwelveMonthsSkipAColumnWithoutAPeriod()
        {
            var workbook = new global::Aspose.Workbook(builder.Build(folder));
            var sheet = workbook.GetWorksheet("Model");
            // Inserting at Q1-2021's column shifts Q1-2021 and every later period one column
            // right. The new column gets the header "Notes", which is not a period.
            sheet.InsertColumn(builder.ColumnOf("Q1-2021"));
            sheet.GetCell(ModelWorkbookBuilder.HeaderRow, builder.ColumnOf("Q1-2021")).Value = "Notes";
            var columnManager = new LanvoraWorkbook(workbook).Model.ColumnManager;

            var lastTwelveMonths = columnManager.GetLastTwelveMonths(columnManager.GetPeriodByIdentifierString("Q2-2021"));

            // The four quarters still come back in order, with the Notes column skipped.
            Assert.Equal(new[] { "Q2-2021", "Q1-2021", "Q4-2020", "Q3-2020" }, lastTwelveMonths.Select(p => p.PeriodString));
        }

        [Fact]
        public void ForecastAndAssumptionColumnsFollowTheMostRecentPeriod()
        {
            var model = Open().Model;

            // Q3-2021 is the most recent period, so it is historical. Q4-2021 is later, so it is
            // both forecast and assumption. FY2021 is forecast but not an assumption column.
            Assert.True(model.IsHistoricalColumn(builder.ColumnOf("Q3-2021")));
            Assert.True(model.IsForecastColumn(builder.ColumnOf("Q4-2021")));
            Assert.True(model.IsAssumptionColumn(builder.ColumnOf("Q4-2021")));
            Assert.True(model.IsForecastColumn(builder.ColumnOf("FY2021")));
            Assert.False(model.IsAssumptionColumn(builder.ColumnOf("FY2021")));
        }

        [Fact]
        public void TranslatorTurnsAFormulaIntoItsRelationalFormAndBack()
        {
            var workbook = Open();
            var profitRow = ModelWorkbookBuilder.RowOf(2);
            var source = workbook.Model.Worksheet.GetCell(profitRow, builder.ColumnOf("Q2-2021"));
            source.Formula = "=I6-H7";

            var relational = workbook.ParseFormula(source);
            var translated = workbook.TranslateFormula(workbook.Model.Worksheet.GetCell(profitRow, builder.ColumnOf("Q3-2021")), relational);

            Assert.Equal("={z_ABCDEF1234_Revenue|Q0}-{z_ABCDEF1234_Cost|Q-1}", relational.RelationalFormulaString);
            Assert.True(translated.Success);
            // Moved to Q3-2021 in column J, Q0 becomes J6 and Q-1 becomes I7.
            Assert.Equal("=J6-I7", translated.Result);
        }

        [Fact]
        public void TranslatedPreviousQuarterSkipsTheFiscalYearColumn()
        {
            var workbook = Open();
            var profitRow = ModelWorkbookBuilder.RowOf(2);
            var source = workbook.Model.Worksheet.GetCell(profitRow, builder.ColumnOf("Q2-2021"));
            source.Formula = "=I6-H7";

            // This overload takes a source cell and a target cell instead of a relational formula.
            var translated = workbook.TranslateFormula(source, workbook.Model.Worksheet.GetCell(profitRow, builder.ColumnOf("Q1-2021")));

            // From Q1-2021 in column H, the previous quarter is Q4-2020 in F. Column G holds
            // FY2020 and is skipped.
            Assert.Equal("=H6-F7", translated.Result);
        }

        [Fact]
        public void SupplementalWorksheetIsReadFromItsWorksheetScopedNames()
        {
            // The Segment Data worksheet has 4 rows of period columns.
            builder.AddSupplementalWorksheet("Segment Data", 4);
            var worksheet = Open().StandardSupplementalWorksheets["Segment Data"];
            var workingRange = worksheet.GetEntireWorkingRange();

            Assert.Equal(builder.ColumnOf("Q1-2021"), worksheet.ColumnManager.GetHeaderCellByIdentifierString("Q1-2021").Column);
            Assert.Equal((6, 3), (workingRange.Row, workingRange.Column));
            // The working range covers the 4 rows and one column per period, starting at row 6,
            // column 3.
            Assert.Equal((4, builder.Periods.Count), (workingRange.RowsCount, workingRange.ColumnsCount));
            Assert.Equal(ModelWorkbookBuilder.HeaderRow + 5, worksheet.GetExpectedLastRow().Row);
        }

        [Fact]
        public void WorkbookWithoutPeriodHeaderNameIsRefused()
        {
            // Without the period header name, construction still succeeds and the failure only
            // shows when Meta is read.
            builder.Without("MO_Common_ColumnHeader");
            var workbook = Open();

            var exception = Assert.Throws<ColumnManagerException>(() => workbook.Meta);
            // Callers catching the base Lanvora exception also catch this one.
            Assert.IsAssignableFrom<BaseLanvoraException>(exception);
        }

        [Fact]
        public void WorkbookWithoutModelWorksheetIsNotALanvoraWorkbook()
        {
            var path = builder.Build(folder);
            var workbook = new global::Aspose.Workbook(path);
            // Renaming the Model worksheet is enough for the constructor to refuse the workbook.
            workbook.GetWorksheet("Model").Name = "Other";

            Assert.Throws<NotLanvoraWorkbookException>(() => new LanvoraWorkbook(workbook));
        }
    }
}
