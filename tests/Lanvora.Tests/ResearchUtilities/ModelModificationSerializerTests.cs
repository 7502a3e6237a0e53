/*
 * Checks reading and writing of model-modification YAML, and how a missing embedded YAML file is
 * reported. The first test builds a model workbook with two rows, writes a YAML document to a
 * temporary file, deserializes it against the workbook, serializes the result and reads that text
 * back again. The second asks the released-file helper for a file the assembly doesn't hold. Each
 * test gets its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lanvora.Tests.Fixtures;
using ModelModification.ModelDefinitions;
using ModelModification.Serialization;
using QuavaNix;
using ResearchUtilities.ModelImprovementUtilities;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class ModelModificationSerializerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-yml-" + Guid.NewGuid().ToString("N"));

        public ModelModificationSerializerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The Units modification is skipped through HasUnits, which checks for the Units range;
        /// because the workbook below has that row, only the Price modification should remain after
        /// deserialization.
        /// </summary>
        private const string Yml = @"Conditions:
  HasUnits:
    Fn::RangeExists: [z_ABCDEF1234_Units]
ZNames:
  z_ABCDEF1234_Price:
    RowName: z_ABCDEF1234_Price
    RowColumnADescription: Price per unit
RowModifications:
  - Identifier:
      RowName: z_ABCDEF1234_Units
    IsSkipped: Condition::HasUnits
  - Identifier:
      RowName: z_ABCDEF1234_Price
    RowPlacementPosition:
      AnchorRowName: z_ABCDEF1234_Revenue
      AnchorLocation: Below
      InsertionOrder: 2
";

        [Fact]
        public void ModelModificationIsReadFromAFileAndWrittenBackWithoutEmptyProperties()
        {
            // The Units and Revenue rows exist so that HasUnits holds and Revenue can serve as
            // Price's anchor row.
            var lanvoraWorkbook = new LanvoraWorkbook(new global::Aspose.Workbook(new ModelWorkbookBuilder()
                .AddRow("z_ABCDEF1234_Units", "Units", 1, 2)
                .AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 20)
                .Build(folder)));
            var path = Path.Combine(folder, "mods.yml");
            File.WriteAllText(path, Yml);

            // .Result blocks on the async read, and the mods it returns already reflect the
            // conditions evaluated against this workbook.
            var mods = ModelModificationSerializer.DeserializeModelModsFromFileAsync(new FileInfo(path), lanvoraWorkbook).Result;

            var row = Assert.Single(mods.RowModifications);
            Assert.Equal("z_ABCDEF1234_Price", row.Identifier.RowName);
            Assert.Equal(AnchorType.Below, row.RowPlacementPosition.AnchorLocation);
            Assert.Equal(2, row.RowPlacementPosition.InsertionOrder);
            Assert.Equal("Price per unit", mods.ZNames["z_ABCDEF1234_Price"].RowColumnADescription);

            // Serializing is expected to write the anchor enum by its name and to leave out
            // properties with no value, such as Notes.
            var written = YmlSerializer.SerializeToYaml(mods);

            Assert.Contains("AnchorLocation: Below", written);
            Assert.DoesNotContain("Notes", written);
            // Reading the written text back against the same workbook must give the same anchor
            // row.
            var reread = ModelModificationSerializer.DeserializeModelModsFromYmlContent(written, lanvoraWorkbook);
            Assert.Equal("z_ABCDEF1234_Revenue", Assert.Single(reread.RowModifications).RowPlacementPosition.AnchorRowName);
        }

        [Fact]
        public void RowModificationsOfAYmlFileThatIsNotThereAreNotReturnedAsAnEmptyList()
        {
            var missing = new List<(string fileName, string nameSpace)> { ("Missing.yml", "ResearchUtilities.ModelImprovementUtilities") };

            // The helper is expected to fail with InvalidDataException wrapping the
            // FileNotFoundException, rather than return an empty list of row mods.
            var error = Assert.Throws<InvalidDataException>(() =>
                ReleasedYmlFileHelper.GetSortedRowMods(null, missing, null, typeof(ReleasedYmlFileHelper).Assembly));

            Assert.IsType<FileNotFoundException>(error.InnerException);
        }
    }
}
