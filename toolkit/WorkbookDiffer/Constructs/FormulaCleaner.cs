/*
 * Normalizes formula text before comparison. Spaces are removed before "=+" is replaced, so "=
 * +A1" becomes "=+A1" and then "=A1".
 */
using XlInterface;

namespace WorkbookDiffer.Constructs
{
    public static class FormulaCleaner
    {
        public static string GetCleanedFormulaString(string baseFormula)
        {
            baseFormula = AddressParser.RemoveSubStrings(baseFormula);
            baseFormula = baseFormula.Replace(" ", string.Empty);
            baseFormula = baseFormula.Replace("=+", "=");

            return baseFormula;
        }
    }
}
