/*
 * Builds a two-sheet model file with ClosedXML, opens it through the Excel application object and
 * wraps the active workbook in Interop.Workbook. The tests then check sheet and name listing,
 * reads of named values, adding names, the toolkit's exceptions for missing sheets and names, and
 * FindAll. Each test builds its own file in a per-instance temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;
using XlInterface;
using XlInterface.Exceptions;
using Xunit;

namespace Lanvora.Tests.Interop
{
    /// <summary>Interop.Workbook/Worksheet/Range/Name over the Excel stand-in, on a small model file.</summary>
    public class InteropWorkbookTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "interop-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One application object per test instance; OpenModel opens the file into it and takes
        /// whichever workbook is active.
        /// </summary>
        private readonly ApplicationClass _excel = new ApplicationClass();

        public InteropWorkbookTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private global::Interop.Workbook OpenModel()
        {
            var path = Path.Combine(_folder, "model.xlsx");
            using (var xl = new XLWorkbook())
            {
                var model = xl.AddWorksheet("Model");
                model.Cell("A2").Value = "Revenue";
                model.Cell("B2").Value = 120.5;
                model.Cell("C2").FormulaA1 = "B2*2";
                xl.AddWorksheet("Income Statement").Cell("A1").Value = "IS";
                xl.DefinedNames.Add("LAN_Revenue", "Model!$B$2");
                // A worksheet-scoped name whose value is a quoted string constant rather than a
                // range.
                model.DefinedNames.Add("WS.LanvoraName", "\"1001\"");
                xl.SaveAs(path);
            }
            _excel.Workbooks.Open(path);
            // as the ribbon does: new Interop.Workbook(Globals.ThisAddIn.Application.ActiveWorkbook)
            return new global::Interop.Workbook(_excel.ActiveWorkbook);
        }

        [Fact]
        public void ReadsTheActiveWorkbooksSheetsNamesAndNamedValues()
        {
            var workbook = OpenModel();

            Assert.Equal(new[] { "Model", "Income Statement" }, workbook.GetWorksheets().Select(w => w.Name));
            var names = workbook.GetNames().ToList();
            Assert.Contains(names, n => n.Identifier == "LAN_Revenue" && n.IsWorkbookScoped);
            // Worksheet-scoped names are listed with their sheet name as a prefix.
            var wsName = names.Single(n => n.Identifier == "Model!WS.LanvoraName");
            Assert.False(wsName.IsWorkbookScoped);
            // The quotes around the constant are stripped in RefersToValue.
            Assert.Equal("1001", wsName.RefersToValue);
            Assert.Equal(120.5, workbook.GetValueByName("LAN_Revenue"));
            var revenue = workbook.GetRangeByName("LAN_Revenue");
            Assert.Equal("$B$2", revenue.GetAddress());
            // Offset(0, 1) moves one column right, from B2 to C2, and the formula is read back
            // with a leading "=".
            Assert.Equal("=B2*2", revenue.Offset(0, 1).Formula);
        }

        [Fact]
        public void AddsWorksheetScopedNamesUnderTheQuotedSheetName()
        {
            var workbook = OpenModel();

            // The sheet name contains a space, so the scoped name is later looked up with the
            // sheet name in single quotes.
            workbook.AddName("LAN_Growth", "Income Statement", "=0.1");
            workbook.AddNameByRefersToValue("LAN_Status", "Final");

            Assert.Equal("=0.1", workbook.GetNamedItem("'Income Statement'!LAN_Growth").RefersTo);
            Assert.Equal("Final", workbook.GetValueByName("LAN_Status"));
            // Adding a name to a sheet the workbook doesn't have throws instead of creating the
            // name.
            Assert.Throws<WorksheetDoesntExistException>(() => workbook.AddName("LAN_X", "Balance Sheet", "=1"));
        }

        [Fact]
        public void MissingSheetsAndNamesAreReportedAsTheToolkitsErrors()
        {
            var workbook = OpenModel();

            Assert.Throws<WorksheetDoesntExistException>(() => workbook.GetWorksheet("Balance Sheet"));
            Assert.False(workbook.CheckWorksheetExists("Balance Sheet"));
            // GetNamedItem returns null for an unknown name, while GetNotNullRangeByName throws.
            Assert.Null(workbook.GetNamedItem("LAN_Missing"));
            Assert.Throws<NamedItemDoesNotExist>(() => workbook.GetNotNullRangeByName("LAN_Missing"));
        }

        [Fact]
        public void FindAllGoesRoundTheSheetOnce()
        {
            var model = OpenModel().GetWorksheet("Model");
            model.GetCell(5, 1).Value = "Revenue growth";

            var found = model.FindAll("revenue", FindOptions.Formulas).Select(c => c.GetAddress());

            // Each match is returned once, in row order; the lower-case search term matches both
            // "Revenue" and "Revenue growth".
            Assert.Equal(new[] { "$A$2", "$A$5" }, found);
        }
    }
}
