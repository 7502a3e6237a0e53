/*
 * Immutable outcome of ColorizerMain.Run, holding the success flag and the workbook that was
 * processed.
 */
using QuavaNix;

namespace Colorizer.Constructs
{
    public class ColorizerResult
    {
        public ColorizerResult(bool success, LanvoraWorkbook resultWorkbook)
        {
            Success = success;
            ResultWorkbook = resultWorkbook;
        }

        public bool Success { get; }

        public LanvoraWorkbook ResultWorkbook { get; }
    }
}
