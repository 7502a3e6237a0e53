/*
 * Exercises the workbook wrapper in the Aspose namespace against a small xlsx file that ClosedXML
 * writes before each test: two inputs in A1 and A2, their product as a formula in A3, a text label
 * in B1, and the defined name Growth pointing at A2. Each test opens the file through the wrapper
 * and reads or changes cells, names, rows, styles or conditional formats, sometimes after saving
 * and reopening. xUnit builds a new instance for each test, so every test gets its own temporary
 * folder and fresh file, and Dispose deletes the folder with everything written into it. Tests in
 * the Aspose collection never run in parallel with each other.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Lanvora.Tests.Fixtures;
using XlInterface;
using XlInterface.Exceptions;
using Xunit;

namespace Lanvora.Tests.Aspose
{
    [Collection("Aspose")]
    public class AsposeWorkbookTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format (32 hex digits, no hyphens) keeps the folders of concurrently
        /// running test instances apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-aspose-" + Guid.NewGuid().ToString("N"));
        private readonly string path;

        public AsposeWorkbookTests()
        {
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, "model.xlsx");
            // The fixture is written with ClosedXML rather than the wrapper, so what the tests
            // read back doesn't depend on the wrapper's own save.
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Data");
                sheet.Cell("A1").Value = 2;
                sheet.Cell("A2").Value = 3;
                // The formula is set without a leading equals sign, but the tests expect the
                // wrapper to report it as =A1*A2 with the value 2*3 = 6.
                sheet.Cell("A3").FormulaA1 = "A1*A2";
                sheet.Cell("B1").Value = "Revenue";
                // Growth uses absolute references to A2, so its value is 3, and inserting rows
                // above row 2 must move it.
                workbook.DefinedNames.Add("Growth", "Data!$A$2");
                workbook.SaveAs(path);
            }
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ValuesAndFormulasAreReadBack()
        {
            // GetCell takes the row first and then the column, both 1-based: (1, 2) is B1 and (3,
            // 1) is A3.
            var sheet = new global::Aspose.Workbook(path).GetWorksheet("Data");

            Assert.Equal(2.0, sheet.GetCell(1, 1).Value);
            Assert.Equal("Revenue", sheet.GetCell(1, 2).Value);
            Assert.Equal("=A1*A2", sheet.GetCell(3, 1).Formula);
            Assert.Equal(6.0, sheet.GetCell(3, 1).Value);
            // A second instance reads the name straight from the file, so the check doesn't depend
            // on the instance above.
            Assert.Equal(3.0, new global::Aspose.Workbook(path).GetValueByName("Growth"));
        }

        [Fact]
        public void FormulaIsRecalculatedAfterItsInputChanges()
        {
            var workbook = new global::Aspose.Workbook(path);
            var sheet = workbook.GetWorksheet("Data");

            sheet.GetCell(1, 1).Value = 5;
            // Calculate is called before A3 is read, so the test expects 5*3 = 15 after
            // recalculation.
            workbook.Application.Calculate();

            Assert.Equal(15.0, sheet.GetCell(3, 1).Value);
        }

        [Fact]
        public void DefinedNameIsAddedReadAndDeleted()
        {
            var workbook = new global::Aspose.Workbook(path);
            var sheet = workbook.GetWorksheet("Data");

            // AddName with a cell records an absolute, sheet-qualified reference, as the RefersTo
            // check shows.
            workbook.AddName("Total", sheet.GetCell(3, 1));
            var name = workbook.GetNamedItem("Total");

            Assert.Equal("=Data!$A$3", name.RefersTo);
            Assert.Equal(6.0, name.RefersToValue);
            // A second AddName under an existing name returns null, and Total keeps pointing at A3
            // until it is deleted.
            Assert.Null(workbook.AddName("Total", sheet.GetCell(1, 1)));
            name.Delete();
            Assert.False(workbook.CheckNameExists("Total"));
        }

        [Fact]
        public void InsertedAndDeletedRowsShiftDependentFormulasAndNames()
        {
            var workbook = new global::Aspose.Workbook(path);
            var sheet = workbook.GetWorksheet("Data");
            // Currency holds a constant rather than a cell reference, so it must come through the
            // row shifts unchanged.
            workbook.AddNameByRefersToValue("Currency", "USD");

            // InsertRows(2, 2) inserts two rows at row 2. A2 moves to A4 and A3 to A5, and both
            // the formula and Growth follow them.
            sheet.InsertRows(2, 2);

            Assert.Equal("=A1*A4", sheet.GetCell(5, 1).Formula);
            Assert.Equal("=Data!$A$4", workbook.GetNamedItem("Growth").RefersTo);

            // Deleting the same two rows moves every reference back to where it started.
            sheet.DeleteRows(2, 2);

            Assert.Equal("=A1*A2", sheet.GetCell(3, 1).Formula);
            Assert.Equal(3.0, workbook.GetValueByName("Growth"));
            Assert.Equal("USD", workbook.GetValueByName("Currency"));
        }

        [Fact]
        public void FindAllLooksInFormulasOrValuesAsAsked()
        {
            var sheet = new global::Aspose.Workbook(path).GetWorksheet("Data");

            // WholeFormula matches the formula text A1*A2 in A3. With WholeFormulaValue the same
            // text finds no cell.
            Assert.Equal("$A$3", Assert.Single(sheet.FindAll("A1*A2", FindOptions.WholeFormula)).GetAddress());
            Assert.Empty(sheet.FindAll("A1*A2", FindOptions.WholeFormulaValue));
            // With default options the search ignores case, so "revenue" finds Revenue in B1, and
            // addresses come back absolute.
            Assert.Equal("$B$1", Assert.Single(sheet.FindAll("revenue")).GetAddress());
        }

        [Fact]
        public void ChangesAndStylesAreKeptBySaveAndReopen()
        {
            var workbook = new global::Aspose.Workbook(path);
            var sheet = workbook.GetWorksheet("Data");
            var cell = sheet.GetCell(1, 2);
            cell.InteriorColor = Color.Yellow;
            cell.FontBold = true;
            cell.ApplyBorder(BorderIndex.Bottom, LineWeightStyle.Medium, Color.Red);
            // A2 becomes 4, so the Total name on A3 should read 2*4 = 8 after reopening while the
            // formula text stays the same.
            sheet.GetCell(2, 1).Value = 4;
            workbook.AddName("Total", sheet.GetCell(3, 1));
            var saved = Path.Combine(folder, "saved.xlsx");
            workbook.SaveAsXlsx(saved);

            // Every check runs on a fresh instance over the saved copy, so only what the xlsx file
            // holds is asserted.
            var reopened = new global::Aspose.Workbook(saved);
            var reopenedCell = reopened.GetWorksheet("Data").GetCell(1, 2);
            var bottom = reopenedCell.Borders.IndexedBorders[BorderIndex.Bottom];

            // Colors are compared by ARGB because Color equality also compares whether a color is
            // a named one, and a color read from a file is not.
            Assert.Equal(Color.Yellow.ToArgb(), reopenedCell.InteriorColor.ToArgb());
            Assert.True(reopenedCell.FontBold);
            Assert.Equal(LineWeightStyle.Medium, bottom.LineWeightStyle);
            Assert.Equal(Color.Red.ToArgb(), bottom.Color.ToArgb());
            Assert.Equal(8.0, reopened.GetValueByName("Total"));
            Assert.Equal("=A1*A2", reopened.GetWorksheet("Data").GetCell(3, 1).Formula);
        }

        [Fact]
        public void DuplicateAndBeginsWithConditionalFormatsReadAsExcelsUniqueValuesAndTextString()
        {
            // ClosedXML adds the two conditional formats to the fixture file in place before the
            // wrapper opens it.
            using (var workbook = new XLWorkbook(path))
            {
                workbook.Worksheet("Data").Range("B1:B3").AddConditionalFormat().WhenIsDuplicate().Fill.SetBackgroundColor(XLColor.Red);
                workbook.Worksheet("Data").Range("B1:B3").AddConditionalFormat().WhenStartsWith("Rev").Fill.SetBackgroundColor(XLColor.Green);
                workbook.Save();
            }

            var conditions = new global::Aspose.Workbook(path).GetWorksheet("Data").GetConditionalFormattings().GetConditions();

            // Sorting the types makes the check independent of the order in which the rules are
            // read back.
            Assert.Equal(new[] { FormatConditionType.UniqueValues, FormatConditionType.TextString }, conditions.Select(c => c.Type).OrderBy(t => t).ToArray());
            Assert.All(conditions, c => Assert.Null(c.Operator));
        }

        [Fact]
        public void OpeningAMissingFileFailsWithCantOpenWorkbook()
        {
            // Assert.Throws requires exactly this type, so any other exception type escaping, such
            // as a file-system one, would fail the test.
            Assert.Throws<CantOpenWorkbookException>(() =>
                new global::Aspose.Application().OpenWorkbook(Path.Combine(folder, "missing.xlsx")));
        }
    }
}
