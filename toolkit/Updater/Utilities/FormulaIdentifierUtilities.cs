using System.Text.RegularExpressions;
using XlInterface;

namespace Updater.Utilities
{
    /// <summary>
    /// Utility that returns whether a formula has particular features.
    /// </summary>
    public static class FormulaIdentifierUtilities
    {
        /// <summary>
        /// Utility that returns whether a formula is array.
        /// </summary>
        public static bool IsArrayFormula(IRange cell)
        {
            var formula = cell.Formula?.ToString();

            // Formula text wrapped in braces also counts as an array formula, even when HasArray
            // is false.
            return cell.HasArray || (!string.IsNullOrEmpty(formula) && formula.StartsWith("{") && formula.EndsWith("}"));
        }

        /// <summary>
        /// Utility that returns whether a formula is a dynamic array formula.
        /// </summary>
        public static bool IsDynamicArrayFormula(IRange cell)
        {
            return cell.HasDynamicArray;
        }

        /// <summary>
        /// Regular expression that identifies the SINGLE function.
        /// </summary>
        public static Regex SingleRegex { get; } = new Regex("SINGLE\\(");

        /// <summary>
        /// Utility that returns whether a formula has the SINGLE function.
        /// </summary>
        public static bool HasSingleFunction(string formula)
        {
            // Case-sensitive match of the name followed by its opening parenthesis. A null formula
            // throws from IsMatch.
            return SingleRegex.IsMatch(formula);
        }

        /// <summary>
        /// Regular expression that identifies external ref cells.
        /// </summary>
        public static Regex ExternalRefRegex { get; } = new Regex(@"(?:'?(?:[A-Za-z]:\\|https?:\/\/)[^'\[]*\[)[^\]]+\](?=.*!)");

        /// <summary>
        /// Utility that returns whether a formula has external references.
        /// </summary>
        public static bool IsExternalRefFormula(IRange cell)
        {
            var formula = cell.Formula?.ToString();

            // Requires a drive-letter or http(s) path, a bracketed workbook name and a later "!",
            // e.g. 'C:\Data\[Book.xlsx]Sheet1'!A1. A bare [Book.xlsx]Sheet1!A1 does not match.
            return !string.IsNullOrEmpty(formula) && ExternalRefRegex.IsMatch(formula);
        }
    }
}
