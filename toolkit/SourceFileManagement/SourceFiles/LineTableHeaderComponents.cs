/*
 * Parses a table header line into column headings, each with its start and end positions and any
 * single filing year found in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceFileManagement.SourceFiles
{
    public class LineTableHeaderComponents
    {
        public const int MaxTitleLength = 57;
        /// <summary>
        /// Header cells are split by tabs or by at least three spaces, a looser rule than the four
        /// spaces LineTableComponents needs for value lines.
        /// </summary>
        private static readonly Regex HeaderSeparation = new Regex(@"\t+| {3,}", RegexOptions.Compiled);

        private static readonly string InitialSpacing = new string(' ', 15);

        public IList<LineTableHeaderComponent> Components { get; }

        private LineTableHeaderComponents(IList<LineTableHeaderComponent> components)
        {
            Components = components;
        }

        /// <summary>
        /// Returns null when spacing is required but the line doesn't start with 15 spaces. It also
        /// returns null when the line lacks that spacing and has fewer separators than the expected
        /// column count, which is 2 if none is given. Only text after a separator becomes a
        /// component, so any text before the first separator is dropped. Example: 15 spaces,
        /// "2021", six spaces, "2020" gives ("2021", 15, 18) and ("2020", 25, 28).
        /// </summary>
        public static LineTableHeaderComponents TryParse(string lineContents, int? mostCommonNumberOfNumericColumns, bool mustStartWithSpacing, Regex containedFilingsYearsRegex)
        {
            lineContents = lineContents.TrimEnd();
            var matches = HeaderSeparation.Matches(lineContents);
            var lineHasInitialSpacing = lineContents.StartsWith(InitialSpacing);
            if(mustStartWithSpacing && !lineHasInitialSpacing)
            {
                return null;
            }
            if (!lineHasInitialSpacing && matches.Count < (mostCommonNumberOfNumericColumns ?? 2))
            {
                return null;
            }
            var components = new List<LineTableHeaderComponent>(matches.Count + 1);
            foreach (Match match in matches)
            {
                var matchStart = match.Index + match.Length;
                var nextMatch = match.NextMatch();

                string contents;
                if (nextMatch.Success)
                {
                    var length = nextMatch.Index - matchStart;
                    contents = lineContents.Substring(matchStart, length);
                }
                else
                {
                    contents = lineContents.Substring(matchStart);
                }

                // The end index is inclusive: the last character of the heading.
                var matchEnd = matchStart + contents.Length - 1;

                var yearInHeading = containedFilingsYearsRegex.Matches(contents);
                // A year is kept only when the regex matches exactly once in the heading. The
                // match must be all digits, or int.Parse throws.
                int? containedFilingsYear = yearInHeading.Count == 1 ? int.Parse(yearInHeading[0].Value) : (int?)null;

                components.Add(new LineTableHeaderComponent(contents, matchStart, matchEnd, containedFilingsYear));
            }
            return new LineTableHeaderComponents(components);
        }
    }
}
