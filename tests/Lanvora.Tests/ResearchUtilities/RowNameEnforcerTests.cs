/*
 * Checks RowNameEnforcer, which is given a section row name, the section's accepted titles and the
 * accepted titles for each expected row name. A row name found on the wrong row is moved, and a
 * missing one is defined on the row whose title matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using ResearchUtilities.Enforcer;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class RowNameEnforcerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-enforcer-" + Guid.NewGuid().ToString("N"));

        public RowNameEnforcerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void MisplacedRowNameIsMovedAndMissingOneAddedToTheRowWithTheExpectedTitle()
        {
            var lanvoraWorkbook = new LanvoraWorkbook(new global::Aspose.Workbook(new ModelWorkbookBuilder()
                .AddRow("MO_Section_Guidance", "Guidance")
                .AddRow("MO_GD_Revenue", "Other")
                .AddRow("z_ABCDEF1234_RevenueGuidance", "Revenue guidance", 1, 2)
                .AddRow("z_ABCDEF1234_EbitGuidance", "EBIT guidance", 3, 4)
                .Build(folder)));
            // "Revenue Guidance" differs from row 8's title only in case, and row 8 is still
            // expected, so titles are matched ignoring case.
            var enforcer = new RowNameEnforcer(lanvoraWorkbook, "MO_Section_Guidance", new HashSet<string> { "Guidance" },
                new Dictionary<string, HashSet<string>>
                {
                    ["MO_GD_Revenue"] = new HashSet<string> { "Revenue Guidance" },
                    ["MO_GD_Ebit"] = new HashSet<string> { "EBIT guidance" },
                });

            var result = enforcer.Run();

            Assert.Empty(result.Errors);
            // MO_GD_Revenue moves from the "Other" row 7 to row 8, and MO_GD_Ebit, undefined
            // before, is added on row 9. One info entry is expected per change.
            Assert.Equal(8, lanvoraWorkbook.Workbook.GetRangeByName("MO_GD_Revenue").Row);
            Assert.Equal(9, lanvoraWorkbook.Workbook.GetRangeByName("MO_GD_Ebit").Row);
            Assert.Equal(2, result.Info.Count);
        }
    }
}
