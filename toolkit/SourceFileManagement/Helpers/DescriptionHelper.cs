/*
 * Scores how closely a filing's line-item description matches a model's Column A description,
 * along with the text clean-up that scoring needs. CompareDescriptionsOnMatchingKeywords runs the
 * pipeline. It strips one qualifying parenthetical and some punctuation, lowercases, folds
 * synonyms onto a canonical phrase and spells out comparison symbols. It then reduces each side to
 * distinct keywords without stop words and hands both lists to a fuzzy list comparer that treats
 * near-spelled words as equal. AreDescriptionsSimilar turns the two directional scores into a yes
 * or no whose strictness depends on a significant-digit count. Separate helpers drop a trailing
 * unit suffix and map uppercase acronyms to the words that spell them in another description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using XlInterface;
using SourceFileManagement.TableGenerator;

namespace SourceFileManagement.Helpers
{
    /// <summary>
    /// Holds no per-call state; each method works only on its arguments and the static tables and
    /// regexes below.
    /// </summary>
    public static class DescriptionHelper
    {
        /// <summary>
        /// Word separators for keyword extraction and acronym expansion; a hyphen or slash splits
        /// like a space, so "non-cash" yields "non" and "cash".
        /// </summary>
        private static readonly char[] DescriptionSplitter = new char[] { ' ', '-', '/' };

        /// <summary>
        /// Characters PreCleanStrings turns into word breaks: it splits on them and rejoins with
        /// spaces, and the resulting extra spaces are collapsed afterwards.
        /// </summary>
        private static readonly char[] DescriptionPreCleaningCharacters = new[]
        { ',', '(', ')', '[', ']', '{', '}', '%' };

        /// <summary>
        /// Collapses any whitespace run to one space, which WordContainedAsSingleWordInString
        /// relies on because it only recognises single-space word boundaries.
        /// </summary>
        private static Regex WhiteSpaceRegex = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Applied after keywords are reduced to a–z, so these never count toward overlap; "than"
        /// also absorbs the text ReplaceSymbolWithWords inserts for &gt; and &lt;, and "y" and "q"
        /// are what splitting "y/y" or "q/q" on the slash leaves.
        /// </summary>
        private static readonly List<string> WordsToExcludeFromComparison = new List<string>
        {
            "and", "or", "of", "a", "about", "an", "are", "as", "at", "be", "by", "for", "from", "how", "i", "in",
            "is", "it", "on", "that", "the", "this", "to", "was", "what", "when", "where", "who", "will", "with",
            "y", "q", "shares", "outstanding", "net", "total", "than"
        };

        /// <summary>
        /// Suffixes marking the text after the last comma as a unit; they are matched
        /// case-sensitively on the raw Column A text, so ", MM" does not qualify.
        /// </summary>
        private static readonly List<string> CommonUnitStringEndings = new List<string>
        { ", mm", ", %", ", % of ltm sales", ", x", ", mm shares", ", $/share", ", bps" };

        /// <summary>
        /// Replacement text is padded with spaces so a symbol written against a number, as in
        /// "&gt;5%", still becomes separate words.
        /// </summary>
        private static readonly Dictionary<string, string> SymbolToTextReplacement = new Dictionary<string, string>
        {
            {">", " greater than " }, { "<", " less than " },
        };

        /// <summary>
        /// Same list object as the synonym table; the first entry of each inner list is the form
        /// its other entries are rewritten to.
        /// </summary>
        private static readonly List<List<string>> SynonymGroups = DescriptionSynonyms.DescriptionsSynonymList;

        /// <summary>
        /// Matches a standalone run of at least two uppercase letters, optionally with one
        /// ampersand inside, bounded by start, end or whitespace: "R&amp;D" and "EBITDA" match,
        /// while "A", "Q3" and "EBITDA," do not, because of length, the digit or the trailing
        /// comma.
        /// </summary>
        public static readonly Regex AcronymRegex = new Regex(@"(?<=^|\s)([A-Z]+[&]?[A-Z]+)(?=\s|$)");

        /// <summary>
        /// Attempt to remove the unit string from a filing description by checking if the unit matches
        /// the unit derived from Column A. If the unit is the same, then we assume there is a chance
        /// they filer included the unit string of the description.
        /// </summary>
        /// <param name="columnADescription"></param>
        /// <param name="rowCell"></param>
        /// <returns></returns>
        public static string AttemptToRemoveUnitStringFromColADescription(string columnADescription, IRange rowCell)
        {
            // A null cell or null text passes through unchanged.
            if (rowCell == null || columnADescription == null)
            {
                return columnADescription;
            }

            // Named range marking where the income statement starts on the Model sheet; when it is
            // absent, only the suffix test can trigger removal.
            var mo_Section_IncomeStatement = rowCell.Workbook.GetRangeByName("MO_Section_IncomeStatement");
            // Removal applies to any Model-sheet row above that section whatever the suffix is, or
            // anywhere when the text ends in a known unit suffix.
            if ((rowCell.Worksheet.Name == "Model"
                 && mo_Section_IncomeStatement != null
                 && rowCell.Row < mo_Section_IncomeStatement.Row) ||
                CommonUnitStringEndings.Any(x => columnADescription.EndsWith(x)))
            {
                //1.  Split the original string by a comma
                var columnADescriptionStringSplit = columnADescription.Split(',');

                // With no comma there is no suffix to drop; otherwise only the last
                // comma-separated part goes and earlier commas are restored, so "Sales, net, mm"
                // becomes "Sales, net".
                if (columnADescriptionStringSplit.Length < 2)
                {
                    return columnADescription;
                }

                //2.  Return the string removing the last comma + unit string
                return string.Join(",", columnADescriptionStringSplit.Take(columnADescriptionStringSplit.Length - 1));
            }

            return columnADescription;
        }

        /// <summary>
        /// Determines whether or not two descriptions are similar enough using a smarter and more
        /// refined definition of similarity
        /// 
        /// For more information, go to the Research/Core Offline/Description Matching Wiki
        /// </summary>
        /// <param name="descOne"></param>
        /// <param name="descTwo"></param>
        /// <param name="numberOfSignificantDigits"></param>
        /// <returns></returns>
        public static (bool, double, double) AreDescriptionsSimilar(string descOne, string descTwo, int numberOfSignificantDigits)
        {
            // Both directional keyword-overlap scores come from the full cleaning and matching
            // pipeline; the digit count only picks the threshold.
            var (filingToModelDescriptionSimilarity, modelToFilingDescriptionSimilarity) = CompareDescriptionsOnMatchingKeywords(descOne, descTwo);

            return IsSimilarEnough(filingToModelDescriptionSimilarity, modelToFilingDescriptionSimilarity, numberOfSignificantDigits);
        }

        /// <summary>
        /// Repeatedly strips parenthesized text from the description, for at most a few passes.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static string CleanAllDescriptionParentheses(string description)
        {
            var maxIterations = 5;
            var iterations = 0;

            // Each pass examines only the first parenthesised group, so if that group is not
            // removable the text stops changing and the cap ends the loop after at most six calls.
            while (description.Contains('(') && description.Contains(')'))
            {
                description = CleanDescriptionParentheses(description);
                iterations++;
                if (iterations > maxIterations)
                {
                    break;
                }
            }

            return description;
        }

        /// <summary>
        /// A bit more code, but efficient. Determines the minimun percent that one string must be similar to
        /// the other, based on the number of digits that have to match during regression
        /// </summary>
        /// <param name="filingToModelDescriptionSimilarity"></param>
        /// <param name="modelToFilingDescriptionSimilarity"></param>
        /// <param name="sigFigs"></param>
        /// <returns></returns>
        private static (bool, double, double) IsSimilarEnough(double filingToModelDescriptionSimilarity, double modelToFilingDescriptionSimilarity, int sigFigs)
        {
            // Only the larger and smaller of the two scores matter, not which direction each came
            // from.
            var maxDescriptionSimilarity = Math.Max(filingToModelDescriptionSimilarity, modelToFilingDescriptionSimilarity);
            var minDescriptionSimilarity = Math.Min(filingToModelDescriptionSimilarity, modelToFilingDescriptionSimilarity);

            bool isSimilar;

            // Thresholds loosen as sigFigs grows: 1, zero and negatives demand one side fully
            // covered and the other at least half, while 5 and above accept any positive lower
            // score with at least 0.1 on the better side.
            switch (sigFigs)
            {
                case <= 1:
                    isSimilar = maxDescriptionSimilarity == 1 && minDescriptionSimilarity >= .5;
                    break;
                case 2:
                    // Example: scores 0.7 and 0.35 pass at 2 digits (0.7 ≥ 0.6, 0.35 ≥ 0.3) but
                    // fail at 1 because neither is 1.
                    isSimilar = maxDescriptionSimilarity >= .6 && minDescriptionSimilarity >= .3;

                    break;
                case 3:
                    //CORE-12263
                    isSimilar = maxDescriptionSimilarity >= .3 && minDescriptionSimilarity >= .1;
                    break;
                case 4:
                    // From 4 digits on, the lower score only needs to be positive.
                    isSimilar = maxDescriptionSimilarity >= .25 && minDescriptionSimilarity > 0;
                    break;
                default:
                    isSimilar = maxDescriptionSimilarity >= .1 && minDescriptionSimilarity > 0;
                    break;
            }

            // The lower score precedes the higher one in the returned tuple.
            return (isSimilar, minDescriptionSimilarity, maxDescriptionSimilarity);
        }

        /// <summary>
        /// Rewrites both descriptions so that any synonym found as a whole, space-bounded phrase
        /// becomes its group's first entry. Groups run in table order and each sees the text as
        /// earlier groups left it, so "cost of sales" becomes "cost of revenue" in the revenue
        /// group and then "cost of goods sold" in the cost-of-goods group. Matching is
        /// case-sensitive, so callers pass lowercase, single-spaced text.
        /// </summary>
        public static (string, string) ReplaceSynonymWords(string filingDescription, string columnADescription)
        {
            // A null on either side returns nulls for both.
            if (filingDescription == null || columnADescription == null)
            {
                return (null, null);
            }

            foreach (var synonym in SynonymGroups)
            {
                foreach (var word in synonym)
                {
                    if (WordContainedAsSingleWordInString(columnADescription, word))
                    {
                        // Once the whole-word check passes, Replace substitutes every occurrence
                        // of the entry, including ones embedded in longer words.
                        columnADescription = columnADescription.Replace(word, synonym.First());
                    }

                    if (WordContainedAsSingleWordInString(filingDescription, word))
                    {
                        filingDescription = filingDescription.Replace(word, synonym.First());
                    }
                }
            }

            return (filingDescription, columnADescription);
        }

        /// <summary>
        /// Unlike synonyms, symbols are replaced wherever they occur, with no word-boundary check.
        /// </summary>
        private static string ReplaceSymbolWithWords(string description)
        {
            foreach (var symbol in SymbolToTextReplacement.Keys)
            {
                description = description.Replace(symbol, SymbolToTextReplacement[symbol]);
            }

            return description;
        }

        /// <summary>
        /// Only a space, or the start or end of the text, counts as a boundary, so "capex, net"
        /// does not contain "capex" by this test.
        /// </summary>
        private static bool WordContainedAsSingleWordInString(string text, string word)
        {
            //W<space> at beginning or middle)
            return text.Contains(" " + word + " ") ||
            //W at beginning
            text.StartsWith(word + " ") ||
            //W at end
            text.EndsWith(" " + word) ||
            //W string
            text == word;
        }



        /// <summary>
        /// Strips the first text in parentheses if it is a number below 100, a single character, 20 or more
        /// characters long, or mentions "note". The result is trimmed.
        /// Brackets are not included b/c that is for a datepicker construct.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        private static string CleanDescriptionParentheses(string description)
        {
            // Adding 1 turns a missing "(" (-1) into 0 and otherwise points just past it, so the
            // search for ")" starts inside the group.
            var parenthesesOpenIndexOf = description.IndexOf("(") + 1;
            var parenthesesCloseIndexOf = description.IndexOf(")", parenthesesOpenIndexOf);

            // With no "(" or no ")" after it, the text is left as is; later groups are never
            // looked at here.
            if (parenthesesOpenIndexOf == 0 || parenthesesCloseIndexOf == -1)
            {
                return description;
            }

            var parenthesesSubString = description.Substring(parenthesesOpenIndexOf, parenthesesCloseIndexOf - parenthesesOpenIndexOf);

            //first condition to check for numbers, second to check for short entries(e.gs) and third to check for explicit mention of note.
            if ((int.TryParse(parenthesesSubString, out var integerResult) && integerResult < 100) || (parenthesesSubString.Length == 1 || parenthesesSubString.Length >= 20 || parenthesesSubString.Contains("note")))
            {
                // Removes the group with both parentheses (content length + 2) and trims. "Revenue
                // (1)" and "Revenue (see note 4)" lose the group, while "Revenue (in millions)" at
                // 11 characters and "()" keep it. The "note" test is case-sensitive and
                // PreCleanStrings calls this before lowercasing, so "(Note 4)" stays.
                return description.Remove(parenthesesOpenIndexOf - 1, parenthesesSubString.Length + 2).Trim();
            }

            return description;
        }

        /// <summary>
        /// Example: "r&amp;d expense, net 2021" gives ["rd", "expense"]: "net" is a stop word and
        /// the year empties out. Uppercase letters are dropped rather than lowered, so callers pass
        /// lowercased text.
        /// </summary>
        public static List<string> GetCleanDescriptionKeyWords(string descriptionInLowerCase)
        {

            var list = new List<string>();
            var cleanWordsList = descriptionInLowerCase.Split(DescriptionSplitter, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();

            foreach (var word in cleanWordsList)
            {
                var cleanWord = System.Text.RegularExpressions.Regex.Replace(word, @"[^a-z]", string.Empty,
                    System.Text.RegularExpressions.RegexOptions.Compiled);
                if (string.IsNullOrWhiteSpace(cleanWord) == false)
                {
                    list.Add(cleanWord);
                }
            }

            // Distinct runs again because different raw words can reduce to the same keyword, as
            // "p&l" and "pl" do.
            return list.Distinct().Except(WordsToExcludeFromComparison).ToList();
        }

        /// <summary>
        /// Pre-cleaning lowercases and single-spaces the text, which synonym matching needs;
        /// symbols are spelled out before keyword extraction, which would otherwise drop &gt; and
        /// &lt; as non-letters.
        /// </summary>
        public static (double filingToModelDescriptionSimilarity, double modelToFilingDescriptionSimilarity) CompareDescriptionsOnMatchingKeywords(string filingDescription, string columnADescription)
        {
            (filingDescription, columnADescription) = PreCleanStrings(filingDescription, columnADescription);

            (filingDescription, columnADescription) = ReplaceSynonymWords(filingDescription, columnADescription);

            filingDescription = ReplaceSymbolWithWords(filingDescription);

            columnADescription = ReplaceSymbolWithWords(columnADescription);

            var filingDescriptionDescriptionWordsList = GetCleanDescriptionKeyWords(filingDescription);
            var columnADescriptionWordsList = GetCleanDescriptionKeyWords(columnADescription);

            return CompareDescriptionWords(filingDescriptionDescriptionWordsList, columnADescriptionWordsList);
        }

        private static (string, string) PreCleanStrings(string filingDescription, string columnADescription)
        {
            filingDescription = PreCleanStrings(filingDescription);
            columnADescription = PreCleanStrings(columnADescription);
            return (filingDescription, columnADescription);
        }

        /// <summary>
        /// Example: "Revenue (in mm)" keeps its group (5 characters, not numeric), splits into
        /// "Revenue " and "in mm", and ends as "revenue in mm".
        /// </summary>
        private static string PreCleanStrings(string str)
        {
            str = CleanDescriptionParentheses(str);
            str = string.Join(" ", str.Split(DescriptionPreCleaningCharacters, StringSplitOptions.RemoveEmptyEntries)).Trim().ToLower();
            // Rejoining with spaces can leave double spaces beside existing ones; this collapses
            // them.
            str = WhiteSpaceRegex.Replace(str, " ");
            return str;
        }

        /// <summary>
        /// Compares the words of two descriptions to each other and returns percent overlap for each one. Uses a levenshtein
        /// measure to determine if words being compared are "similar", which means the words differ by one letter
        /// (two letters for longer words).
        /// </summary>
        /// <param name="filingDescriptionWords"></param>
        /// <param name="columnADescriptionWords"></param>
        /// <returns></returns>
        public static (double filingToModelDescriptionSimilarity, double modelToFilingDescriptionSimilarity) CompareDescriptionWords(List<string> filingDescriptionWords, List<string> columnADescriptionWords)
        {
            // Word order is ignored; AssessIfWordsAreLikelyTheSame decides which keyword pairs
            // count as matches.
            var similarityResult = ListSimilarityComparer.GetSimilarityWithoutOrder(filingDescriptionWords,
                columnADescriptionWords, AssessIfWordsAreLikelyTheSame);

            return (similarityResult.List1ToList2Similarity, similarityResult.List2ToList1Similarity);

        }

        public static (bool wordsAreTheSame, int levenshteinDistance) AssessIfWordsAreLikelyTheSame(string first,
            string second)
        {
            var levenshteinDistance = TableGenerator.StringDistance.DamerauLevenshteinDistance(first, second);
            // Tolerance depends on the longer word: under 6 characters one edit is allowed,
            // otherwise two. "cost" and "cast" (1 edit) match, and so do "expense" and "expenses"
            // (length 8, 1 edit).
            var allowableMismatch = Math.Max(first.Length, second.Length) < 6 ? 1 : 2;
            var wordsAreTheSame = levenshteinDistance <= allowableMismatch;

            return (wordsAreTheSame, levenshteinDistance);
        }

        /// <summary>
        /// Gives true and the matches in order, duplicates included, when AcronymRegex finds any;
        /// otherwise false and a null list.
        /// </summary>
        public static bool TryGetAcronym(string str, out List<string> acronyms)
        {
            var acronymMatches = AcronymRegex.Matches(str);
            var hasAcronyms = acronymMatches.Count > 0;
            acronyms = acronymMatches.Count > 0 ? acronymMatches.Cast<Match>().Select(match => match.Value).ToList() : null;
            return hasAcronyms;

        }

        /// <summary>
        /// Looks for each acronym of strWithAcronym as consecutive words in str whose initials
        /// spell it, with an "&amp;" letter also accepting the word "and". Returns false only when
        /// strWithAcronym has no acronym; true can come with an empty dictionary.
        /// </summary>
        public static bool TryGetEquivalentWordsForAcronyms(string strWithAcronym, string str,
            out Dictionary<string, string> acronymDictionary)
        {
            // Assigned before the early return, so the out value is never null.
            acronymDictionary = new Dictionary<string, string>();
            if (TryGetAcronym(strWithAcronym, out var acronyms) == false)
            {
                return false;
            }

            // The words of str come out lowercased by PreCleanStrings, so letters are compared
            // case-insensitively below.
            var strWords = PreCleanStrings(str).Split(DescriptionSplitter, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
            var existingMatchCounter = 0;
            foreach (var acronym in acronyms)
            {
                // An acronym present verbatim among the words gets no entry but still counts
                // toward the early-exit total.
                if (strWords.Any(x => x == acronym))
                {
                    existingMatchCounter++;
                    continue;
                }
                var acronymLetters = acronym.ToCharArray().ToList();
                var strBuilder = new StringBuilder();
                // Example: for "R&D" against "Research and development costs", the run from
                // "research" collects "research", "and" for & and "development", three words for
                // three letters, so "R&D" maps to "research and development".
                for (var i = 0; i < strWords.Count(); i++)
                {
                    for (var j = 0; acronymLetters.Count() > j && strWords.Count() > i + j; j++)
                    {
                        if (strWords[i + j].ToLower().StartsWith(acronymLetters[j].ToString().ToLower()))
                        {
                            strBuilder.Append(strWords[i + j] + " ");
                        } else if (strWords[i+j].ToLower() == "and" && acronymLetters[j] == '&')
                        {
                            strBuilder.Append("and ");
                        }
                        else
                        {
                            // A mismatch empties the collected words but does not stop the inner
                            // loop, which goes on testing later letters against later words.
                            strBuilder.Clear();
                        }
                    }

                    // A run is accepted when the collected text has as many words as the acronym
                    // has letters.
                    if (strBuilder.ToString().Trim().Split(' ').Count() == acronymLetters.Count())
                    {
                        // The same acronym can appear twice among the matches; this guard avoids
                        // the duplicate-key exception Dictionary.Add would throw.
                        if (acronymDictionary.TryGetValue(acronym, out var test))
                        {
                            break;
                        }
                        acronymDictionary.Add(acronym, strBuilder.ToString().Trim());
                        break;
                    }
                }

                // Stops once expanded plus verbatim acronyms add up to the number of matches.
                if (acronymDictionary.Count + existingMatchCounter == acronyms.Count())
                {
                    break;
                }
            }

            return true;
        }
    }
}
