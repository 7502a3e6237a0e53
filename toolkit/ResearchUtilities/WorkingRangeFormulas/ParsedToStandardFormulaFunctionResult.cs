/*
 * Holds an ordered list of From/To text pairs and rewrites a formula by replacing only the first
 * occurrence of each From, either into a new string or in place in the caller's StringBuilder.
 * Pairs are applied in list order, each searching text already changed by earlier pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ResearchUtilities.WorkingRangeFormulas
{
    public class ParsedToStandardFormulaFunctionResult
    {
        public ParsedToStandardFormulaFunctionResult()
        {
            FoundOccurances = false;
            FormulaReplacements = new List<(string From, string To)>();
        }

        public ParsedToStandardFormulaFunctionResult(IEnumerable<(string From, string To)> replacements)
        {
            this.FormulaReplacements = replacements.ToList();
            // True only when at least one pair was passed, so an empty sequence behaves like the
            // parameterless constructor.
            this.FoundOccurances = replacements.Any();
        }
        
        public bool FoundOccurances { get; }

        public List<(string From, string To)> FormulaReplacements { get; }

        public string ApplyReplacements(string formula)
        {
            var builder = new StringBuilder(formula);
            StringBuilderReplaceFirstOccurance(builder);

            return builder.ToString();
        }

        public void ApplyReplacements(StringBuilder formulaBuilder)
        {
            StringBuilderReplaceFirstOccurance(formulaBuilder);
        }

        private void StringBuilderReplaceFirstOccurance(StringBuilder formulaBuilder)
        {
            if (!this.FoundOccurances)
            {
                return;
            }

            this.FormulaReplacements
                .ForEach(r =>
                    {
                        // Searches the current text. For example, "A+A" with the pair ("A","B")
                        // matches at index 0 and becomes "B+A", leaving the second A unchanged.
                        var letter = formulaBuilder.ToString().IndexOf(r.From);
                        
                        // An empty From would match at index 0, so it is skipped.
                        if (letter >= 0 && r.From.Length > 0)
                        {
                            formulaBuilder.Replace(r.From, r.To, letter, r.From.Length);    
                        }
                    }
                );
        }
    }
}
