/*
 * Rewrites a formula by replacing, for each stored text pair in list order, only the first
 * occurrence of the first string with the second. The string overload works on a copy, while the
 * StringBuilder overload edits the caller's builder in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModelModification.WorkingRangeFormulas
{
    public class ParsedToStandardFormulaFunctionResult
    {
        public ParsedToStandardFormulaFunctionResult()
        {
            FoundOccurances = false;
            FormulaReplacements = new List<(string, string)>();
        }

        public ParsedToStandardFormulaFunctionResult(IEnumerable<(string, string)> replacements)
        {
            FormulaReplacements = replacements.ToList();
            // An empty sequence leaves FoundOccurances false, so formulas pass through unchanged.
            FoundOccurances = replacements.Any();
        }

        public bool FoundOccurances { get; }

        public List<(string, string)> FormulaReplacements { get; }

        public string ApplyReplacements(string formula)
        {
            StringBuilder formulaBuilder = new StringBuilder(formula);

            StringBuilderReplaceFirstOccurance(formulaBuilder);

            return formulaBuilder.ToString();
        }

        public void ApplyReplacements(StringBuilder formulaBuilder)
        {
            StringBuilderReplaceFirstOccurance(formulaBuilder);
        }

        private void StringBuilderReplaceFirstOccurance(StringBuilder formulaBuilder)
        {
            if (!FoundOccurances) return;
            FormulaReplacements.ForEach(
                r =>
                {
                    // Searched on the current text, so a later pair can match text that an earlier
                    // pair produced.
                    int foundIndex = formulaBuilder.ToString().IndexOf(r.Item1);

                    // The range limits Replace to the match at foundIndex, so "A+A" with ("A","B")
                    // becomes "B+A"; empty search strings are skipped.
                    if (foundIndex >= 0 && r.Item1.Length > 0) formulaBuilder.Replace(r.Item1, r.Item2, foundIndex, r.Item1.Length);
                }
            );
        }
    }
}
