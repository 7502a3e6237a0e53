using System;
using System.Collections.Generic;
using System.IO;
using Lanvora.Tests.Fixtures;
using ModelModification.ModelDefinitions;
using QuavaNix;
using Xunit;

namespace Lanvora.Tests.ModelModification
{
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
            var criteria = new RowExistenceCriteria(new[] { "z_ABCDEF1234_Units" })
            {
                ForbiddenPreExistingRanges = new List<string> { "z_ABCDEF1234_Revenue" }
            };

            var result = criteria.EvaluateExistenceCriteria(target);

            Assert.False(result.CriteriaPassed);
            Assert.Contains("The required names did not exist: z_ABCDEF1234_Units", result.FailureMessage);
            Assert.Contains("The forbidden names exist: z_ABCDEF1234_Revenue", result.FailureMessage);
            Assert.True(new RowExistenceCriteria(new[] { "z_ABCDEF1234_Revenue" }).EvaluateExistenceCriteria(target).CriteriaPassed);
        }
    }
}
