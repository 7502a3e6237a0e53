/*
 * Copies the success flag and the resulting workbook out of a colorizer result into a read-only
 * toolkit result, set once at construction.
 */
using QuavaNix;
using Colorizer.Constructs;
using ToolkitUtilities;

namespace ColorizerWrapper
{
    public class ColorizerToolkitResult : IToolkitResult
    {
        public bool Success { get; }

        public LanvoraWorkbook ResultWorkbook { get; }

        public ColorizerToolkitResult(ColorizerResult result)
        {
            Success = result.Success;
            ResultWorkbook = result.ResultWorkbook;
        }
    }
}
