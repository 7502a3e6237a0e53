/*
 * Splits cell-comment text into an author heading and a body, and tests whether text already has
 * the canonical "heading, newline, body" shape. GetAuthorComment recognises a leading "lanvora"
 * line, optionally followed by a parenthesised letters-only tag. IsLanvoraFormatted rebuilds the
 * text from those parts and compares it with the original.
 */
using System.Text.RegularExpressions;

namespace QuavaNix.MiscUtilities
{
    public static class LanvoraCommentUtilities
    {
        public const string LanvoraHeading = "Lanvora:";

        public static bool IsLanvoraFormatted(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;

            var (heading, comment) = GetAuthorComment(text);

            // Example: "Lanvora:\nabc" splits into ("Lanvora:", "abc") and rebuilds identically,
            // giving true; "lanvora: abc" gives the same parts but rebuilds as "Lanvora:\nabc",
            // giving false.
            return heading + "\n" + comment == text;
        }

        public static (string author, string comment) GetAuthorComment(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return (string.Empty, string.Empty);

            var authorLineExactRegex = "^ *(lanvora) *\\([A-Za-z]+\\) *(: *\\n *|: *|\\n *)";
            var authorLineRegex = "^ *(lanvora) *(: *\\n *|: *|\\n *)";

            Match lanvoraLineExactMatch = Regex.Match(text, authorLineExactRegex, RegexOptions.IgnoreCase);
            Match lanvoraLineMatch = Regex.Match(text, authorLineRegex, RegexOptions.IgnoreCase);

            string authorHeader;
            string comment;

            if (lanvoraLineExactMatch.Success)
            {
                // A second search finds the first parenthesised run of letters. Because the exact
                // pattern is anchored at the start, that run is the tag, so "lanvora (Admin): x"
                // yields ("Lanvora (Admin):", "x").
                var match = Regex.Match(text, "\\([A-Za-z]+\\)", RegexOptions.IgnoreCase);
                var userType = text.Substring(match.Index, match.Length);

                authorHeader = "Lanvora " + userType + ":";
                comment = text.Substring(lanvoraLineExactMatch.Length);
                return (authorHeader, comment);
            }

            if (lanvoraLineMatch.Success)
            {
                authorHeader = LanvoraHeading;
                comment = text.Substring(lanvoraLineMatch.Length);
                return (authorHeader, comment);
            }

            // Text with no recognised heading is kept whole as the body under the default heading.
            authorHeader = LanvoraHeading;
            comment = text;

            return (authorHeader, comment);
        }
    }
}
