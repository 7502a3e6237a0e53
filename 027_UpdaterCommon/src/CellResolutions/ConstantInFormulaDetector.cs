using System.Text.RegularExpressions;

namespace Updater.CellResolutions
{
    public static class ConstantInFormulaDetector
    {
        private static readonly Regex NonAddressConstantRegex = new Regex(@"(?<![a-zA-Z]|:|_|\d+|\$)\$?\d+(?!:|'!|.x|[a-zA-Z]|\d+|_|\$)");
        private static readonly Regex NumberNotSurroundedByQuotes = new Regex(@"(?<!""|\d+)\$?\d+(?!""|\d+)");

        public static bool CheckIfConstantInFormula(string formula)
        {
            if (NonAddressConstantRegex.IsMatch(formula))
            {
                // regex also matches numbers surrounded by quotes. See if if the formula contains a number that is NOT surrounded by quotes
                if (NumberNotSurroundedByQuotes.IsMatch(formula))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
