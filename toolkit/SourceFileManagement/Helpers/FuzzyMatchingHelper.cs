/*
 * Decides whether two filing descriptions, such as the texts of a previous and a current row, say
 * the same thing despite differences in dates, punctuation, wording and spelling.
 * CleanFilingDescriptions normalises both strings in a fixed sequence: lowercasing, stripping
 * period and date wording, removing punctuation, dropping numbers near "common stock", folding
 * synonyms and collapsing repeated adjacent words. The row comparison then tries an exact match, a
 * whole-string edit-distance score and a keyword-overlap score from DescriptionHelper in turn, and
 * falls back to a weighted blend of the last two.
 */
using SourceFileManagement.TableGenerator;
using SourceFileManagement.TableGenerator.Constructs;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static SourceFileManagement.TableGenerator.TableGeneratorUtilities;
using static SourceFileManagement.Helpers.DescriptionHelper;

namespace SourceFileManagement.Helpers
{
    public class FuzzyMatchingHelper
    {
        /// <summary>
        /// A blend of two scores that each missed their own threshold stays below 0.2 × 0.88 + 0.8
        /// × 0.93 = 0.92, so this check passes only through one of the shortcut returns of 1.
        /// </summary>
        private static float TOTAL_SIMILARITY_THRESHOLD = .95f;
        /// <summary>
        /// Minimum edit-distance score on cleaned text, used both by the stand-alone check and as a
        /// row-comparison shortcut.
        /// </summary>
        private static float LEVENSHTEIN_SIMILARITY_THRESHOLD = .93f;
        /// <summary>
        /// Minimum average of the two directional keyword-overlap scores for the row-comparison
        /// shortcut.
        /// </summary>
        private static float WORD_BY_WORD_SIMILARITY_THRESHOLD = .88f;
        /// <summary>
        /// Removed by plain substring replacement after lowercasing.
        /// </summary>
        private static List<string> TemporalPhrases = new List<string>
        {
            "end of year",
            "end of period",
            "beginning of year",
            "beginning of period",
            "during the period"
        };
        private static Regex ParenthesisAndCommaPattern = new Regex("\\(|\\)|\\,");
        private static Regex WhitespaceReplacementPattern = new Regex("\\/|\\—");
        private static Regex AlphaNumericWhitespacePattern = new Regex("[^a-zA-Z0-9 ]");

        /// <summary>
        /// By the time this runs, earlier steps have already deleted commas, "$" and ".", so in
        /// practice it removes digit runs.
        /// </summary>
        private static Regex CommonStockPattern = new Regex("\\$?\\d+(?:,\\d+)*(?:\\.\\d+)?");

        #region Private_Methods

        /// <summary>
        /// Lowercasing runs first because the phrase lists, the "common stock" test and the synonym
        /// entries are lowercase. Synonym folding precedes duplicate removal because it can create
        /// repeats: "sales revenue" becomes "revenue revenue" and then "revenue".
        /// </summary>
        private static (string, string) CleanFilingDescriptions(string descOne, string descTwo)
        {
            (descOne, descTwo) = ConvertDescriptionsToLowercase(descOne, descTwo);
            (descOne, descTwo) = RemoveTemporalText(descOne, descTwo);
            (descOne, descTwo) = RemoveProblematicSymbols(descOne, descTwo);
            (descOne, descTwo) = RemoveNonAlphaNumeric(descOne, descTwo);
            (descOne, descTwo) = CleanKeywordSpecificText(descOne, descTwo);
            (descOne, descTwo) = ReplaceSynonymWords(descOne, descTwo);
            (descOne, descTwo) = RemoveReplicatedSideBySideWords(descOne, descTwo);
            
            return (descOne, descTwo);
        }

        /// <summary>
        /// Deletes each phrase's ToString() text wherever it occurs and trims only the ends, so
        /// inner double spaces remain.
        /// </summary>
        private static string RemovePhrases<T>(string inputStr, List<T> phrases)
        {
            return phrases
                .Aggregate(inputStr, (current, phrase) => current.Replace(phrase.ToString(), string.Empty)).Trim();
        }

        private static (string, string) RemoveTemporalText(string descOne, string descTwo)
        {
            // Only when a description parses as temporal text are its parsed years and the month,
            // year and "ended" patterns removed; each side is parsed on its own.
            if (TemporalText.TryParse(descOne, out var temporalTextOne))
            {
                descOne = RemovePhrases(descOne, temporalTextOne!.ParsedYears);
                descOne = MultipleMonthsRegex.Replace(descOne, string.Empty);
                descOne = MultipleYearsRegex.Replace(descOne, string.Empty);
                descOne = MonthsEndedRegex.Replace(descOne, string.Empty);
                descOne = WeeksEndedRegex.Replace(descOne, string.Empty);
            }
            
            if (TemporalText.TryParse(descTwo, out var temporalTextTwo))
            {
                descTwo = RemovePhrases(descTwo, temporalTextTwo!.ParsedYears);
                descTwo = MultipleMonthsRegex.Replace(descTwo, string.Empty);
                descTwo = MultipleYearsRegex.Replace(descTwo, string.Empty);
                descTwo = MonthsEndedRegex.Replace(descTwo, string.Empty);
                descTwo = WeeksEndedRegex.Replace(descTwo, string.Empty);
            }

            // Day-date patterns and the fixed phrases are removed whether or not parsing
            // succeeded.
            descOne = Regex.Replace(descOne, DateRegexPatternDay, string.Empty);
            descTwo = Regex.Replace(descTwo, DateRegexPatternDay, string.Empty);
            descOne = RemovePhrases(descOne, TemporalPhrases);
            descTwo = RemovePhrases(descTwo, TemporalPhrases);

            return (descOne, descTwo);
        }

        private static (string, string) RemoveProblematicSymbols(string descOne, string descTwo)
        {
            // Parentheses and commas are deleted without a space, so "(loss)" becomes "loss";
            // slashes and em dashes become spaces.
            descOne = ParenthesisAndCommaPattern.Replace(descOne, string.Empty);
            descTwo = ParenthesisAndCommaPattern.Replace(descTwo, string.Empty);
            descOne = WhitespaceReplacementPattern.Replace(descOne, " ");
            descTwo = WhitespaceReplacementPattern.Replace(descTwo, " ");

            return (descOne, descTwo);
        }

        private static (string, string) RemoveNonAlphaNumeric(string descOne, string descTwo)
        {
            string emDash = "—";
            descOne = Regex.Replace(descOne, emDash, " ");
            descTwo = Regex.Replace(descTwo, emDash, " ");
            // Every other character outside letters, digits and spaces is deleted, joining the
            // parts: "r&d" becomes "rd" and "non-controlling" becomes "noncontrolling".
            descOne = AlphaNumericWhitespacePattern.Replace(descOne, string.Empty);
            descTwo = AlphaNumericWhitespacePattern.Replace(descTwo, string.Empty);

            return (descOne, descTwo);
        }

        /// <summary>
        /// Keeps the first of each run of equal neighbours: ["net","net","income","net"] gives
        /// ["net","income","net"]; empty input gives an empty list.
        /// </summary>
        private static List<string> RemoveBackToBackDuplicates(List<string> input)
        {
            List<string> output = new();
            if (!input.Any())
            {
                return output;
            }

            output.Add(input[0]);
            for (int i = 1; i < input.Count; i++)
            {
                if (input[i] != input[i - 1])
                {
                    output.Add(input[i]);
                }
            }

            return output;
        }

        private static (string, string) RemoveReplicatedSideBySideWords(string descOne, string descTwo)
        {
            // Splitting on single spaces keeps empty tokens where spaces were doubled, and
            // repeated empty tokens collapse like words.
            List<string> wordsOne = descOne.Split(' ').ToList();
            List<string> wordsTwo = descTwo.Split(' ').ToList();
            List<string> filteredWordsOne = RemoveBackToBackDuplicates(wordsOne);
            List<string> filteredWordsTwo = RemoveBackToBackDuplicates(wordsTwo);

            return (string.Join(" ", filteredWordsOne), string.Join(" ", filteredWordsTwo));
        }

        private static (string, string) ConvertDescriptionsToLowercase(string descOne, string descTwo)
        {
            descOne = descOne.ToLowerInvariant();
            descTwo = descTwo.ToLowerInvariant();
            return (descOne, descTwo);
        }

        private static (string, string) CleanKeywordSpecificText(string descOne, string descTwo)
        {
            // Numbers are dropped only from a description mentioning "common stock"; each side is
            // checked on its own.
            if (descOne.Contains("common stock"))
            {
                descOne = CommonStockPattern.Replace(descOne, string.Empty);
            }

            if (descTwo.Contains("common stock"))
            {
                descTwo = CommonStockPattern.Replace(descTwo, string.Empty);
            }

            return (descOne, descTwo);
        }

        #endregion

        #region Internal_Methods

        /// <summary>
        /// Cleans both strings together, then returns 1 minus the Damerau-Levenshtein distance
        /// ratio, so a higher value means closer text.
        /// </summary>
        internal static float GetLevenshteinOnlySimilarity(string descOne, string descTwo)
        {
            (descOne, descTwo) = CleanFilingDescriptions(descOne, descTwo);
            return 1 - StringDistance.DamerauLevenshteinDistanceRatio(descOne, descTwo);
        }

        #endregion

        #region Public_Methods

        public static bool AreFilingDescriptionsSimilarByLevenshtein(string descOne, string descTwo)
        {
            return GetLevenshteinOnlySimilarity(descOne, descTwo) >= LEVENSHTEIN_SIMILARITY_THRESHOLD;
        }

        private static double GetPreviousAndCurrentRowSimilarity(string previousText, string currentText)
        {
            // Identical raw text returns 1 before any cleaning.
            if (previousText == currentText)
            {
                return 1;
            }
            (previousText, currentText) = CleanFilingDescriptions(previousText, currentText);

            float levenshteinSimilarityScore = 1 - StringDistance.DamerauLevenshteinDistanceRatio(previousText, currentText);

            // A cleaned edit score at or above the threshold also counts as a full match.
            if (levenshteinSimilarityScore >= LEVENSHTEIN_SIMILARITY_THRESHOLD)
            {
                return 1;
            }

            // Cleaned text is already lowercase, as GetCleanDescriptionKeyWords expects; its a–z
            // filter drops any digits that cleaning left.
            List<string> filingDescriptionDescriptionWordsList = GetCleanDescriptionKeyWords(previousText);
            List<string> columnADescriptionWordsList = GetCleanDescriptionKeyWords(currentText);

            var similarityResult = ListSimilarityComparer.GetSimilarityWithoutOrder(filingDescriptionDescriptionWordsList,
                columnADescriptionWordsList, AssessIfWordsAreLikelyTheSame);

            // Both directions weigh equally: overlaps of 1.0 and 0.8 average 0.9, which passes the
            // 0.88 shortcut.
            double wordBySimilarityScore = (float)((similarityResult.List1ToList2Similarity + similarityResult.List2ToList1Similarity) / 2);
            
            if (wordBySimilarityScore >= WORD_BY_WORD_SIMILARITY_THRESHOLD)
            {
                return 1;
            }

            // Example: an edit score of 0.9 and a word score of 0.8 give 0.16 + 0.72 = 0.88.
            double weightedTotalSimilarityScore = wordBySimilarityScore * .2 + levenshteinSimilarityScore * .8;

            return weightedTotalSimilarityScore;
        }


        public static bool ArePreviousRowAndCurrentRowSimilar(string previousText, string currentText)
        {
            return GetPreviousAndCurrentRowSimilarity(previousText, currentText) >= TOTAL_SIMILARITY_THRESHOLD;
        }

        #endregion
    }
}
