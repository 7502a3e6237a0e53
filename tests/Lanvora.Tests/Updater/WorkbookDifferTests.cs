/*
 * Checks the custom-workbook differ on two generated models: an original, and a custom copy in
 * which the user overwrote one input, replaced another with a formula and inserted a row of their
 * own. Both come from UpdaterModels.Build, and the new-model slot reuses the original file because
 * only custom-against-original changes are asserted. The differ's result is cast to
 * CustomWorkbookDetectedChanges and read for the Model worksheet.
 */
using System.Collections.Generic;
using System.Linq;
using Lanvora.Tests.Fixtures;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using Xunit;
using static Lanvora.Tests.Updater.UpdaterModels;

namespace Lanvora.Tests.Updater
{
    [Collection("Aspose")]
    public class WorkbookDifferTests : UpdaterModels
    {
        /// <summary>
        /// Diffs input cells of the Dates and Drivers period types on the Model sheet only, between
        /// the rows named MO_Common_ColumnHeader and MO_Section_ModelChecks, which Build adds as
        /// the last row; named rows are looked up in column 1.
        /// </summary>
        private static WorkbookDiffingOptions Options() => new WorkbookDiffingOptions(true,
            new List<PeriodCellToDiff> { new PeriodCellToDiff(PeriodTypesToDiff.Dates, CellType.Inputs), new PeriodCellToDiff(PeriodTypesToDiff.Drivers, CellType.Inputs) },
            new List<WorksheetDiffingOptions> { new WorksheetDiffingOptions("Model", "MO_Common_ColumnHeader", "MO_Section_ModelChecks", firstNamedRowsColumnNumber: 1, lastColumnSearchedNumber: -1) });

        private ModelWorkbookBuilder Original() => Model("Q3-2021.1", "Q3-2021")
            .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 17, "=SUM(H6:K6)")
            .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C7:F7)", 7, 7, 8, 8, "=SUM(H7:K7)");

        [Fact]
        public void DetectsChangedCellsAndAddedRows()
        {
            var original = Build(Original());
            var custom = Build(Model("Q3-2021.1", "Q3-2021")
                .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 99, 17, "=SUM(H6:K6)")
                .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C7:F7)", 7, 7, 8, "=J7*2", "=SUM(H7:K7)")
                .AddRow("a_user", "My row", 1).Without("a_user"));
            var container = new UpdaterWorkbookContainer(new CustomUpdaterWorkbook(custom), new OriginalUpdaterWorkbook(original), new NewUpdaterWorkbook(original));

            var changes = (CustomWorkbookDetectedChanges)new global::Updater.CustomWorkbookDiffer.CustomWorkbookDiffer(container, Options()).Diff();

            var model = changes.WorksheetDetectedChanges["Model"];
            // Keeps only data changes and labels each by row name and period: Revenue's eighth
            // value, 16 changed to 99, gives the Revenue name followed by Q3-2021, and Cost's
            // Q4-2021 input 8 replaced by =J7*2 counts as well.
            var changed = model.ExistingRowMods.Values.SelectMany(r => r.Modifications.Values).Where(d => d.IsDataChange)
                .Select(d => d.RowName + " " + d.Column.Identifier).ToList();
            Assert.Equal(new[] { Revenue + " Q3-2021", Cost + " Q4-2021" }, changed);
            // The user's row is expected under the key of the named row above it, Cost, and at row
            // 8, right after Revenue at 6 and Cost at 7.
            var added = Assert.Single(model.AddedRows);
            Assert.Equal(Cost, added.Key);
            Assert.Equal(8, added.Value.RowObject.OldRow.Row);
        }
    }
}
