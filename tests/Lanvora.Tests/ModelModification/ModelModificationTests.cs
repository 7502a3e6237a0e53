/*
 * Exercises model modification on workbooks built by ModelWorkbookBuilder and opened through
 * Aspose. Row existence criteria are evaluated against a workbook's names. A row is extracted from
 * one model, round-tripped through YAML and inserted into another model by BlockOfRowsAdder. The
 * insertion places the row below its anchor, rewrites its formula references to the target's rows
 * and shifts the rows beneath it down; when the criteria fail, the target is left unchanged and an
 * alert is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using global::ModelModification.Extraction;
using global::ModelModification.ModelDefinitions;
using global::ModelModification.Serialization;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.RowInsertionAndModification;
using ResearchUtilities.ModelModifications.UserMessages;
using Xunit;

namespace Lanvora.Tests.ModelModification
{
    /// <summary>
    /// Shares the "Aspose" xUnit collection with the other Aspose-based test classes, so their
    /// tests don't run in parallel.
    /// </summary>
    [Collection("Aspose")]
    public class ModelModificationTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-modmod-" + Guid.NewGuid().ToString("N"));

        public ModelModificationTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ExistenceCriteriaFailWhenARequiredRowIsMissingOrAForbiddenOneExists()
        {
            var target = new LanvoraWorkbook(new global::Aspose.Workbook(new ModelWorkbookBuilder()
                .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11)
                .Build(folder)));
            // Every required name must exist and every forbidden name must be absent; both
            // failures here are reported in one message.
            var criteria = new RowExistenceCriteria(new[] { "z_ABCDEF1234_Units" })
            {
                ForbiddenPreExistingRanges = new List<string> { "z_ABCDEF1234_Revenue" }
            };

            var result = criteria.EvaluateExistenceCriteria(target);

            Assert.False(result.CriteriaPassed);
            Assert.Contains("The required names did not exist: z_ABCDEF1234_Units", result.FailureMessage);
            Assert.Contains("The forbidden names exist: z_ABCDEF1234_Revenue", result.FailureMessage);
            // With only a required name that exists and no forbidden names, the criteria pass.
            Assert.True(new RowExistenceCriteria(new[] { "z_ABCDEF1234_Revenue" }).EvaluateExistenceCriteria(target).CriteriaPassed);
        }

        // Source: Revenue (row 6) and Double revenue (row 7, =C6*2...), extracted and applied to a target whose Revenue is row 7
        private List<ModelModificationRow> ExtractDoubleRevenue()
        {
            var source = new LanvoraWorkbook(new global::Aspose.Workbook(new ModelWorkbookBuilder()
                .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62)
                .AddRow("z_ABCDEF1234_DoubleRevenue", "Double revenue", "=C6*2", "=D6*2", "=E6*2", "=F6*2", "=G6*2", "=H6*2", "=I6*2", "=J6*2", "=K6*2", "=L6*2")
                .Build(folder)));
            var rows = new ModelModificationExtractor().ExtractWithoutSerialize((StandardWorksheet)source.Model, new List<int> { 7 });
            // The YAML round trip hands the adder rows as they would be read back from a
            // serialized file, not the extractor's own objects.
            return YmlSerializer.DeserializeFromYaml<List<ModelModificationRow>>(YmlSerializer.SerializeToYaml(rows));
        }

        /// <summary>
        /// Revenue sits at row 7 here, one row lower than in the source, so formula references to
        /// it have to shift by one.
        /// </summary>
        private LanvoraWorkbook Target() => new LanvoraWorkbook(new global::Aspose.Workbook(new ModelWorkbookBuilder()
            .AddRow("z_ABCDEF1234_Units", "Units", 1, 1, 1, 1, 4, 1, 1, 1, 1, 4)
            .AddRow("z_ABCDEF1234_Revenue", "Revenue", 20, 21, 22, 23, 86, 24, 25, 26, 27, 102)
            .AddRow("z_ABCDEF1234_Costs", "Costs", 5, 5, 5, 5, 20, 5, 5, 5, 5, 20)
            .Build(folder)));

        [Fact]
        public void ExtractedRowIsInsertedBelowItsAnchorInAnotherModelWithItsFormulaTranslated()
        {
            var rows = ExtractDoubleRevenue();
            var target = Target();

            var result = new BlockOfRowsAdder((StandardWorksheet)target.Model, rows).Apply();

            Assert.True(result.WasSuccessful, string.Join("; ", result.AllUserMessages.Select(m => m.Message)));
            var added = target.Workbook.GetRangeByName("z_ABCDEF1234_DoubleRevenue");
            // The target's Revenue is row 7, so the new row lands directly below it at row 8.
            Assert.Equal(8, added.Row);
            Assert.Equal("Double revenue", target.Model.Worksheet.GetCell(8, 1).Value);
            // The source's =C6*2 now points at the target's Revenue row, and the same holds in the
            // last period column, L.
            Assert.Equal("=C7*2", target.Model.Worksheet.GetCell(8, 3).Formula);
            Assert.Equal("=L7*2", target.Model.Worksheet.GetCell(8, 12).Formula);
            // Costs moves from row 8 to row 9 because a row was inserted above it.
            Assert.Equal(9, target.Workbook.GetRangeByName("z_ABCDEF1234_Costs").Row);
        }

        [Fact]
        public void RowIsNotInsertedWhenItsExistenceCriteriaFail()
        {
            var rows = ExtractDoubleRevenue();
            // Requires a name that the target doesn't have, so the criteria fail.
            rows[0].RowExistenceCriteria = new RowExistenceCriteria(new[] { "z_ABCDEF1234_Price" });
            var target = Target();

            var result = new BlockOfRowsAdder((StandardWorksheet)target.Model, rows).Apply();

            Assert.Null(target.Workbook.GetRangeByName("z_ABCDEF1234_DoubleRevenue"));
            var alert = Assert.Single(result.Alerts.OfType<RowNotInsertedDueToExistenceCriteriaAlert>());
            Assert.Contains("The required names did not exist: z_ABCDEF1234_Price", alert.Message);
            // Costs is still at row 8, so nothing was inserted.
            Assert.Equal(8, target.Workbook.GetRangeByName("z_ABCDEF1234_Costs").Row);
        }
    }
}
