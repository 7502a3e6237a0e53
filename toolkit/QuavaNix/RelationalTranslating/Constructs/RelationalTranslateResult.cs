/*
 * Bundles the output of translating one relational formula: the new formula text, the parsed
 * source formula, and one translated precedent for each source precedent. Success and the list of
 * successful precedents are worked out in the constructor rather than passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuavaNix.RelationalTranslating.Constructs
{
    /// <summary>
    /// Class for returning the results from translating a relational formula
    /// in one place to another.
    /// </summary>
    public struct RelationalTranslateResult
    {
        public bool Success { get; }

        public string Result { get; }

        public RelationalFormula RelationalFormula { get; }

        public List<TranslatedPrecedent> AllTranslatedPrecedents { get; }

        public List<TranslatedPrecedent> SuccessfullyTranslatedPrecedents { get; }

        public RelationalTranslateResult(
            string result,
            RelationalFormula relationalFormula,
            List<TranslatedPrecedent> translatedPrecedents)
        {
            this.Result = result;
            this.AllTranslatedPrecedents = translatedPrecedents;
            this.SuccessfullyTranslatedPrecedents = translatedPrecedents.Where(p => p.SuccessfullyTranslated)
                                                                        .ToList();
            this.RelationalFormula = relationalFormula;
            // Only precedents that parsed as relational decide Success. Non-relational and
            // deleted-row precedents carry error messages, but they are ignored here. An empty
            // list gives true.
            this.Success = translatedPrecedents
                                .Where(p => p.OriginalPrecedent.IsRelational)
                                .All(p => p.SuccessfullyTranslated);
        }
    }
}
