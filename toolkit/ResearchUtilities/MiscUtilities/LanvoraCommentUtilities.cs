/*
 * Splits comment text into a normalized author prefix and the remaining body, and tests whether
 * text already has exactly the layout that the prefix, a newline and the body would rebuild.
 */
using System;
using System.Text.RegularExpressions;

namespace ResearchUtilities.MiscUtilities
{
    public static class LanvoraCommentUtilities
    {
        public const string LanvoraHeading = "Lanvora:";

        public static bool IsLanvoraFormatted(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var (authorPrefix, comment) = GetAuthorComment(text);
            // The rebuilt text must match exactly, so "Lanvora:\nHi" passes. "Lanvora: Hi" and
            // "lanvora:\nHi" fail, because the prefix is always rebuilt with a newline and fixed
            // casing.
            return authorPrefix + "\n" + comment == text;
        }

        public static (string authorPrefix, string comment) GetAuthorComment(string text)
        {
            string authorPrefix;
            string comment;
            if (string.IsNullOrWhiteSpace(text))
            {
                authorPrefix = String.Empty;
                comment = String.Empty;
            }
            else
            {
                // Both patterns are anchored at the start of the text. The separator alternatives
                // are tried in order, so a colon followed by a newline consumes both.
                string analystWithUserStringPattern = @"^ *(lanvora) *\([A-Za-z]+\) *(: *\n *|: *|\n *)";
                string analystNoUserStringPattern = @"^ *(lanvora) *(: *\n *|: *|\n *)";

                var analystWithUserMatch = Regex.Match(text, analystWithUserStringPattern, RegexOptions.IgnoreCase);
                var analystNoUserMatch = Regex.Match(text, analystNoUserStringPattern, RegexOptions.IgnoreCase);

                if (analystWithUserMatch.Success)
                {
                    string authorPattern = @"\([A-Za-z]+\)";
                    // The first parenthesized run of letters in the text is the one the anchored
                    // pattern matched right after the heading word.
                    var authorMatch = Regex.Match(text, authorPattern, RegexOptions.IgnoreCase);
                    var username = text.Substring(authorMatch.Index, authorMatch.Length);

                    authorPrefix = "Lanvora " + username + ":";
                    comment = text.Substring(analystWithUserMatch.Length);
                }
                else if (analystNoUserMatch.Success)
                {
                    authorPrefix = LanvoraHeading;
                    comment = text.Substring(analystNoUserMatch.Length);
                }
                else
                {
                    // Unrecognized text keeps its whole body as the comment, so IsLanvoraFormatted
                    // returns false for it.
                    authorPrefix = LanvoraHeading;
                    comment = text;
                }
            }

            return (authorPrefix, comment);
        }
    }
}
