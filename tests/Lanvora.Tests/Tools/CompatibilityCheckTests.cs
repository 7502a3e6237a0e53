/*
 * Builds a small model workbook with ClosedXML, adds the defined names the checks look for,
 * optionally applies one fault, and saves it. The saved file is then opened with Aspose, and
 * either the whole CompatibilityCheckRunner or a single check runs against it. Each test works in
 * its own temp folder, which the constructor creates and Dispose deletes with its contents. The
 * unaltered model is the baseline where every runner result passes. Each other test changes one
 * thing and expects the matching check to fail, and usually to name the offending name, sheet or
 * cell in its description.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using Lanvora.Tests.Fixtures;
using ToolkitCompatibilityChecks;
using ToolkitCompatibilityChecks.Checks;
using Xunit;

namespace Lanvora.Tests.Tools
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so these share the
    /// "Aspose" collection's one-at-a-time execution with the other tool test classes.
    /// </summary>
    [Collection("Aspose")]
    public class CompatibilityCheckTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own GUID-named folder and
        /// never sees another test's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-compat-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Ten period values where the fifth and tenth are the quarter sums: 10+11+12+13 = 46 and
        /// 14+15+16+17 = 62.
        /// </summary>
        private readonly ModelWorkbookBuilder builder = new ModelWorkbookBuilder()
            .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62);

        public CompatibilityCheckTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // A good model: the builder's, with the Front Page and model-check names the updater needs.
        private string GoodModel(Action<XLWorkbook> fault = null)
        {
            // Build writes the workbook into the folder and returns its path; ClosedXML then
            // reopens that file to add names before saving it in place.
            var path = builder.Build(folder);
            using (var workbook = new XLWorkbook(path))
            {
                workbook.DefinedNames.Add("FP.DataSourceName", "'Front Page'!$A$2");
                workbook.DefinedNames.Add("FP.Disclaimer", "'Front Page'!$A$3");
                workbook.DefinedNames.Add("MO_Common_CompanyTitle", "Model!$A$1");
                // The model-check section is the whole row just above LastRow; if LastRow were 8
                // this would add "Model!$7:$7".
                workbook.DefinedNames.Add("MO_Section_ModelChecks", $"Model!${builder.LastRow - 1}:${builder.LastRow - 1}");
                // The fault runs after the good names are in place, so a test can delete or
                // repoint one of them before the single Save.
                fault?.Invoke(workbook);
                workbook.Save();
            }
            return path;
        }

        /// <summary>
        /// Each call opens a separate Aspose workbook from disk, so checks run in one test never
        /// share state.
        /// </summary>
        private static global::Aspose.Workbook Open(string path) => new global::Aspose.Workbook(path);

        [Fact]
        public void EveryCheckPassesOnAGoodModel()
        {
            var results = new CompatibilityCheckRunner(Open(GoodModel()), null).RunChecks();

            // The runner yields six results on the good model; the macros check is also run on its
            // own on a fresh copy.
            Assert.Equal(6, results.Count);
            Assert.All(results, r => Assert.True(r.CheckPassed, r.CheckName + ": " + r.CheckResultDescription));
            Assert.True(new MacrosAndFormControlsCheck(Open(GoodModel())).Run().CheckPassed);
        }

        [Fact]
        public void MissingRequiredNameFailsAndStopsTheRunner()
        {
            // With one required name removed, the runner returns only the failing result rather
            // than running the remaining checks.
            var results = new CompatibilityCheckRunner(Open(GoodModel(w => w.DefinedNames.Delete("MO.CompanyName"))), null).RunChecks();

            var result = Assert.Single(results);
            Assert.False(result.CheckPassed);
            Assert.Contains("MO.CompanyName", result.CheckResultDescription);
        }

        [Fact]
        public void TooManyDefinedNamesFail()
        {
            // Five thousand extra names all pointing at one cell; only their count matters to the
            // check.
            var path = GoodModel(w => Enumerable.Range(0, 5000).ToList().ForEach(i => w.DefinedNames.Add("Extra" + i, "Model!$B$1")));

            Assert.False(new ExcessiveDefinedNamesCheck(Open(path)).Run().CheckPassed);
        }

        [Fact]
        public void DataPastColumn2000Fails()
        {
            // Column 2001 is the first column past the 2000 limit the test name refers to.
            var result = new ExcessiveUnusedColumnsCheck(Open(GoodModel(w => w.Worksheet("Front Page").Cell(1, 2001).Value = 1))).Run();

            Assert.False(result.CheckPassed);
            Assert.Contains("Front Page", result.CheckResultDescription);
        }

        [Fact]
        public void MacrosFail()
        {
            var path = GoodModel();
            // The Open XML SDK adds a VBA project part straight into the saved package, after
            // ClosedXML has finished with the file.
            using (var document = SpreadsheetDocument.Open(path, true))
            {
                var vba = document.WorkbookPart.AddNewPart<VbaProjectPart>();
                using (var stream = vba.GetStream())
                {
                    stream.Write(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, 0, 4);
                }
            }

            var result = new MacrosAndFormControlsCheck(Open(path)).Run();

            Assert.False(result.CheckPassed);
            Assert.Contains("macros", result.CheckResultDescription);
        }

        [Fact]
        public void BadPeriodHeaderFails()
        {
            var column = builder.ColumnOf("Q2-2020");
            var result = new PeriodHeaderFormatCheck(Open(GoodModel(w => w.Worksheet("Model").Cell(ModelWorkbookBuilder.HeaderRow, column).Value = "2Q 2020"))).Run();

            Assert.False(result.CheckPassed);
            // The description must name $D$5, the header cell of Q2-2020, so this relies on the
            // builder putting that period in column D of header row 5.
            Assert.Contains("$D$5", result.CheckResultDescription);
        }

        [Fact]
        public void WorkBelowTheLastRowFails()
        {
            // A value three rows below the model's last row, in column C, is outside the working
            // range.
            var result = new WorkingRangeCheck(Open(GoodModel(w => w.Worksheet("Model").Cell(builder.LastRow + 3, 3).Value = 5)), null).Run();

            Assert.False(result.CheckPassed);
            Assert.Contains("Model", result.CheckResultDescription);
        }

        [Fact]
        public void RenamedRequiredWorksheetIsFixedAndAMissingOneIsNot()
        {
            // The sheet is renamed but FP.Disclaimer is re-added pointing at the renamed sheet,
            // which is what makes this case fixable.
            var workbook = Open(GoodModel(w =>
            {
                w.Worksheet("Front Page").Name = "Cover";
                w.DefinedNames.Delete("FP.Disclaimer");
                w.DefinedNames.Add("FP.Disclaimer", "Cover!$A$3");
            }));
            var check = new RequiredWorksheetsCheck(workbook);

            var result = check.Run();
            Assert.False(result.CheckPassed);
            Assert.Equal(CompatibilityCheckResult.Fixable.Yes, result.CanBeFixed);
            Assert.True(check.Fix().FixSuccessful);
            // Fix is checked on the same workbook object the check was built with, which must now
            // have the sheet under its required name again.
            Assert.True(workbook.CheckWorksheetExists("Front Page"));

            // Here FP.Disclaimer is deleted and not re-added, and the same rename is expected to
            // be reported as not fixable.
            var unfixable = new RequiredWorksheetsCheck(Open(GoodModel(w => { w.Worksheet("Front Page").Name = "Cover"; w.DefinedNames.Delete("FP.Disclaimer"); }))).Run();
            Assert.Equal(CompatibilityCheckResult.Fixable.No, unfixable.CanBeFixed);
        }
    }
}
