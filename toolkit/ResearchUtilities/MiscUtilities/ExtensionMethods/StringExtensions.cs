/*
 * String helpers for loose date matching, reversed concatenation, and detecting numeric literals
 * in an Excel formula parsed with Irony.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    using System;
    using System.Globalization;
    using System.Linq;
    using QuavaNix.MiscUtilities;
    using QuavaNix.MiscUtilities.Extension;
    using Enums;
    using Irony.Parsing;
    using XlInterface;
    public static class StringExtensions
    {
        public static bool ContainsDateTime(this string rawDate, DateTime dateTime)
        {
            // Year, month and day are independent substring tests on unpadded invariant-culture
            // digits. Month 3 searches for "3" anywhere in the text, in any position or order.
            if (!rawDate.Contains(dateTime.Year.ToString(CultureInfo.InvariantCulture)))
            {
                return false;
            }

            if (!rawDate.Contains(dateTime.Month.ToString(CultureInfo.InvariantCulture)))
            {
                return false;
            }

            if (!rawDate.Contains(dateTime.Day.ToString(CultureInfo.InvariantCulture)))
            {
                return false;
            }

            return true;
        }

        public static string ConcatAfter(this string str1, string str0)
        {
            // The argument goes first: "b".ConcatAfter("a") gives "ab".
            return str0 + str1;
        }

        public static bool FormulaContainsAtLeastOneConstant(this string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }

            // Null or empty formulas give false. Otherwise only leaf nodes of the parse tree whose
            // grammar term is named NumberToken count.
            return formula
                .ParseFormula()
                .AllNodesBreadthFirst()
                .Where(n => n.ChildNodes.Count == 0)
                .Any(n => n.Term.Name == "NumberToken");
        }
    }
}
