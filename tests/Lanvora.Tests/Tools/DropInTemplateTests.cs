/*
 * Tests drop-in template insertion by DropInTemplateToolMain. Template() builds a template with
 * ClosedXML that holds an Instructions sheet and a Guidance sheet carrying a sheet-scoped name and
 * one text cell. The metadata asks only for the Guidance sheet. The first insert must place
 * Guidance after the model's Front Page and Model sheets and carry across both its cell value and
 * its GD_Revenue name. Inserting the same template again must add the copy as "Guidance (1)" so it
 * does not clash with the sheet already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DropInTemplateTool;
using DropInTemplateTool.DropInTemplateFetcher;
using Lanvora.Tests.Fixtures;
using Serilog.Core;
using Xunit;

namespace Lanvora.Tests.Tools
{
    [Collection("Aspose")]
    public class DropInTemplateTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-dropin-" + Guid.NewGuid().ToString("N"));

        public DropInTemplateTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Metadata for one sheet to add to the workbook, with chronological period order and the
        /// given reporting frequency.
        /// </summary>
        private static WorksheetMetadata Sheet(string name, string frequency) =>
            new WorksheetMetadata { SheetName = name, ReportingFrequency = frequency, PeriodOrder = "CHRONOLOGICAL", AddToWorkbook = true };

        /// <summary>
        /// Each call rewrites Template.xlsx at the same path and returns a new Aspose workbook, so
        /// the second insert gets a fresh template.
        /// </summary>
        private global::Aspose.Workbook Template()
        {
            var path = Path.Combine(folder, "Template.xlsx");
            using (var workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Instructions");
                var guidance = workbook.AddWorksheet("Guidance");
                guidance.Cell(2, 1).Value = "Revenue guidance";
                // The name is defined on the Guidance worksheet and covers its whole row 2, which
                // holds the guidance text.
                guidance.DefinedNames.Add("GD_Revenue", "Guidance!$2:$2");
                workbook.SaveAs(path);
            }
            return new global::Aspose.Workbook(path);
        }

        /// <summary>
        /// Workbook properties whose frequency and period order match the values in the sheet
        /// metadata.
        /// </summary>
        private static Dictionary<string, object> Properties() =>
            new Dictionary<string, object> { { "DropInSheetReportingFrequency", "QFY" }, { "DropInSheetPeriodOrder", "CHRONOLOGICAL" } };

        [Fact]
        public void CompatibleWorksheetIsInsertedAfterTheModelWithItsNamesAndADuplicateIsRenamed()
        {
            var model = new global::Aspose.Workbook(new ModelWorkbookBuilder().Build(folder));
            var metadata = new DropInTemplateMetadata { Name = "Guidance", WorksheetMetadata = new List<WorksheetMetadata> { Sheet("Guidance", "QFY") } };
            var tool = new DropInTemplateToolMain(null, Logger.None, null);
            var inserted = new List<string>();
            // The model built by the builder has no extra rows; the insert adds Guidance into it
            // directly.
            tool.InsertLanvoraDropInTemplateWorksheet(metadata, Template(), model, inserted, Properties(), false);

            Assert.Equal(new[] { "Front Page", "Model", "Guidance" }, model.GetWorksheets().Select(w => w.Name));
            Assert.Equal("Revenue guidance", model.GetWorksheet("Guidance").GetCell(2, 1).Value);
            Assert.Contains(model.GetWorksheet("Guidance").GetNames(), n => n.Identifier == "GD_Revenue");

            // A second insert of the same metadata into the same model, with a new empty list.
            tool.InsertLanvoraDropInTemplateWorksheet(metadata, Template(), model, new List<string>(), Properties(), false);
            Assert.True(model.CheckWorksheetExists("Guidance (1)"));
        }
    }
}
