/*
 * Evaluates a YAML document of named conditions and row modifications against a workbook whose
 * only model name is MO_Revenue, then deserializes the result. Condition references and inline
 * conditions are replaced by booleans, and rows whose IsSkipped comes out true are removed from
 * the list.
 */
using System;
using System.IO;
using Lanvora.Tests.Fixtures;
using ModelModification.Serialization;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality;
using ResearchUtilities.ModelModifications.Conditionality.Constructs;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class ConditionEvaluatorTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-conditions-" + Guid.NewGuid().ToString("N"));

        public ConditionEvaluatorTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// With MO_Revenue present and MO_Cost absent, NoCost is true, RevenueAndCost is false and
        /// CostOrRevenue is true.
        /// </summary>
        private const string Yml = @"Conditions:
  NoCost:
    Fn::Not:
      Fn::RangeExists: [MO_Cost]
  RevenueAndCost:
    Fn::And:
      - Fn::RangeExists: [MO_Revenue]
      - Fn::RangeExists: [MO_Cost]
  CostOrRevenue:
    Fn::Or:
      - Fn::RangeExists: [MO_Cost]
      - Fn::RangeExists: [MO_Revenue]
RowModifications:
  - Name: A
    IsSkipped: Condition::NoCost
  - Name: B
    IsSkipped: Condition::RevenueAndCost
  - Name: C
    Flag: Condition::CostOrRevenue
    Inline:
      Fn::Not:
        Fn::RangeExists: [MO_Revenue]
";

        [Fact]
        public void ConditionsAreEvaluatedAgainstTheWorkbookAndSkippedRowsRemoved()
        {
            var path = new ModelWorkbookBuilder().AddRow("MO_Revenue", "Revenue", 1, 2).Build(folder);
            var lanvoraWorkbook = new LanvoraWorkbook(new global::Aspose.Workbook(path));

            var evaluated = YmlSerializer.DeserializeFromYaml<ModelModificationAndConditionsWrapper>(
                new ConditionEvaluator(lanvoraWorkbook).Evaluate(Yml));

            // Row A is dropped because NoCost makes it skipped; B stays, with IsSkipped evaluated
            // to false.
            Assert.Equal(2, evaluated.RowModifications.Count);
            Assert.Equal("B", evaluated.RowModifications[0]["Name"]);
            Assert.Equal("false", evaluated.RowModifications[0]["IsSkipped"].ToString().ToLower());
            Assert.Equal("true", evaluated.RowModifications[1]["Flag"].ToString().ToLower());
            // The inline Not of an existing range evaluates to false.
            Assert.Equal("false", evaluated.RowModifications[1]["Inline"].ToString().ToLower());
        }
    }
}
