/*
 * Tests IndexOffsetFormulaRemover, which finds formulas of the INDEX(name,1,COLUMN()-1) form and
 * rewrites them as direct cell references, and SectionHeaderUpdater, which maps a section row's
 * name to a header. Each test adds rows with ModelWorkbookBuilder, writes the workbook into a
 * folder unique to the test instance, opens it through Aspose and checks cells by row and column.
 * Dispose deletes the folder with its contents.
 */
using System;
using System.IO;
using System.Linq;
using GardaNia;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using ResearchUtilities.MiscUtilities;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, so this class never runs in
    /// parallel with other classes marked "Aspose".
    /// </summary>
    [Collection("Aspose")]
    public class MiscUtilitiesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-research-" + Guid.NewGuid().ToString("N"));

        public MiscUtilitiesTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private LanvoraWorkbook Open(ModelWorkbookBuilder builder) => new LanvoraWorkbook(new global::Aspose.Workbook(builder.Build(folder)));

        [Fact]
        public void IndexOffsetFormulasAreFoundAndReplacedByDirectReferences()
        {
            // The first added row lands on worksheet row 6 and the second on row 7. In D7,
            // COLUMN()-1 is 4-1 = 3, so the INDEX picks the third cell of MO_Revenue's row, C6. E7
            // uses the name directly and is not reported.
            var builder = new ModelWorkbookBuilder()
                .AddRow("MO_Revenue", "Revenue", 10, 11, 12, 13)
                .AddRow("MO_Growth", "Growth", null, "=INDEX(MO_Revenue,1,COLUMN()-1)*2", "=MO_Revenue*3");
            var worksheet = Open(builder).Model.Worksheet;

            var found = IndexOffsetFormulaRemover.GetCellsWithIndexOffsetFormulas(worksheet).ToList();
            Assert.Equal(new[] { "D7" }, found.Select(c => c.GetAddress(false, false)));

            var result = IndexOffsetFormulaRemover.ReplaceIndexOffsetWithDirectCellReference(found.Single());

            Assert.True(result.WasSuccessful);
            Assert.Equal("=C6*2", worksheet.GetCell(7, 4).Formula.ToString());
            Assert.Empty(IndexOffsetFormulaRemover.GetCellsWithIndexOffsetFormulas(worksheet));
        }

        [Fact]
        public void IndexOffsetOnAMissingNameIsAnErrorAndLeavesTheFormula()
        {
            var builder = new ModelWorkbookBuilder()
                .AddRow("MO_Revenue", "Revenue", 10, 11)
                .AddRow("MO_Growth", "Growth", null, "=INDEX(MO_Revenue,1,COLUMN()-1)+INDEX(MO_Missing,1,COLUMN()-1)");
            // MO_Missing is not defined in the workbook, so the rewrite ends in an error and that
            // INDEX term stays in the formula.
            var cell = Open(builder).Model.Worksheet.GetCell(7, 4);

            var result = IndexOffsetFormulaRemover.ReplaceIndexOffsetWithDirectCellReference(cell);

            Assert.True(result.HasError);
            Assert.Contains("INDEX(MO_Missing", cell.Formula.ToString());
        }

        [Fact]
        public void SectionHeaderIsUpdatedOnSectionHeaderRows()
        {
            var builder = new ModelWorkbookBuilder()
                .AddRow("MO_Section_BalanceSheet", "Balance Sheet")
                .AddRow("MO_Cash", "Cash", 1, 2)
                .AddRow("MO_Section_Segments", "Segments");
            var model = Open(builder).Model;
            var updater = new SectionHeaderUpdater();
            var current = LanvoraNames.SectionHeaders.IncomeStatement;

            Assert.Same(LanvoraNames.SectionHeaders.BalanceSheet, updater.TryUpdateSectionHeader(model.Worksheet.GetCell(6, 1), current, model));
            Assert.Same(current, updater.TryUpdateSectionHeader(model.Worksheet.GetCell(7, 1), current, model));
            // Without the add flag, a section row name with no known header yields the header
            // named MO_Section_OperatingStats. With the flag, a new header named after the row is
            // made and stored in SectionHeadersDict under that name.
            Assert.Equal("MO_Section_OperatingStats", updater.TryUpdateSectionHeader(model.Worksheet.GetCell(8, 1), current, model).Name);

            var added = updater.TryUpdateSectionHeader(model.Worksheet.GetCell(8, 1), current, model, addNewSectionHeaderIfNotExist: true);
            Assert.Equal("MO_Section_Segments", added.Name);
            Assert.Same(added, updater.SectionHeadersDict["MO_Section_Segments"]);
        }
    }
}
