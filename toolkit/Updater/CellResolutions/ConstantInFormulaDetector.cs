using System.Text.RegularExpressions;

namespace Updater.CellResolutions
{
    /// <summary>
    /// Reports whether a formula holds a literal number besides cell addresses. For example,
    /// "=A1*12" gives true and "=A1+B2" gives false.
    /// </summary>
    public static class ConstantInFormulaDetector
    {
        private static readonly Regex NonAddressConstantRegex = new Regex(@"(?<![a-zA-Z]|:|_|\d+|\$)\$?\d+(?!:|'!|.x|[a-zA-Z]|\d+|_|\$)");
        private static readonly Regex NumberNotSurroundedByQuotes = new Regex(@"(?<!""|\d+)\$?\d+(?!""|\d+)");

        public static bool CheckIfConstantInFormula(string formula)
        {
            foreach (Match match in NonAddressConstantRegex.Matches(formula))
            {
                // regex also matches numbers surrounded by quotes. See if this match is a number that is NOT surrounded by quotes
                Match unquoted = NumberNotSurroundedByQuotes.Match(formula, match.Index);
                // The quote check must match at the same index, because a later match belongs to a
                // different number.
                if (unquoted.Success && unquoted.Index == match.Index)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
