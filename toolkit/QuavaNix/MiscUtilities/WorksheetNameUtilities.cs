/*
 * Quotes a worksheet name unless it is letters and digits that both start and end with a letter.
 */
using System.Text.RegularExpressions;

namespace QuavaNix.MiscUtilities
{
    public static class WorksheetNameUtilities
    {
        /// <summary>
        /// Example: "Data" and "Q4Data" stay bare, while "Sheet1", which ends in a digit, and "My
        /// Sheet" come back quoted.
        /// </summary>
        private static Regex alphanumericOnlyRegex = new Regex("^[A-Za-z]([A-Za-z0-9]*[A-Za-z])*$");

        public static string WrapInSingleQuotesIfNecessary(this string worksheetName)
        {
            if (!alphanumericOnlyRegex.IsMatch(worksheetName))
            {
                return $"'{worksheetName}'";
            }
            else
            {
                return worksheetName;
            }
        }
    }
}
