using System;
using System.IO;
using ColorizerWrapper;
using ColorizerWrapper.Exceptions;
using Lanvora.Tests.Fixtures;
using Xunit;

namespace Lanvora.Tests.Colorizer
{
    [Collection("Aspose")]
    public class ClassicColorizerWrapperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-colorizer-wrapper-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A single model row with two values is enough to colorize.
        /// </summary>
        private readonly ModelWorkbookBuilder builder = new ModelWorkbookBuilder().AddRow("z_ABCDEF1234_Revenue", "Revenue", 10, 11);

        public ClassicColorizerWrapperTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void RunHandsBackTheColorizedWorkbookAsAToolkitResult()
        {
            var workbook = ColorizerTests.Open(builder, folder);

            var result = new ClassicColorizerWrapper(workbook).Run();

            Assert.True(result.Success);
            // The workbook is colorized in place, and the result carries the same instance.
            Assert.Same(workbook, result.ResultWorkbook);
        }

        [Fact]
        public void WorkbookAlreadyClassicBecomesAToolkitException()
        {
            var workbook = ColorizerTests.Open(builder, folder);
            new ClassicColorizerWrapper(workbook).Run();

            // The first run recorded Classic in the workbook, so the second run is refused and the
            // wrapper turns that into its toolkit exception.
            var e = Assert.Throws<AlreadyInDesiredColorSchemeToolkitException>(() => new ClassicColorizerWrapper(workbook).Run());
            Assert.Contains("Classic", e.Message);
        }

        [Fact]
        public void OldTemplateBecomesAToolkitException()
        {
            var workbook = ColorizerTests.Open(builder, folder, "6.0.0.0");

            Assert.Throws<ColorizerTemplateVersionToolkitException>(() => new ClassicColorizerWrapper(workbook).Run());
        }
    }
}
