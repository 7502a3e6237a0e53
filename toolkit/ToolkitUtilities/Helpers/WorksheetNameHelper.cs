/*
 * Wraps a worksheet name in single quotes when Helper.NeedQuoteInFormula returns true.
 */
using Aspose;

namespace ToolkitUtilities.Helpers
{
    public static class WorksheetNameHelper
    {
        public static string WrapInSingleQuotesIfRequired(this string worksheetName) =>
            Helper.NeedQuoteInFormula(worksheetName) ? $"\'{worksheetName}\'" : worksheetName;
    }
}
