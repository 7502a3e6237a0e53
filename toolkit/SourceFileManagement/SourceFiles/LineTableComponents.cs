/*
 * Splits one source line into a descriptive label and a run of numeric table columns, then picks
 * out the line's parsed values that lie in those columns. IdentifyAndCreateTableComponents finds
 * the split point. SetValuesInTableColumns must run before GetValuesInColumn, because
 * ValuesInTableColumns stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceFileManagement.SourceFiles;

namespace SourceFileManagement.SourceFiles
{
    public class LineTableComponents
    {
        private static readonly int MinTabCharactersForTableSeperator = 1;
        public const int MinSpaceCharactersForTableSeperator = 4;

        private static readonly int MaxAlphabetsInNumericComponentOfTable = 5;

        /// <summary>
        /// Matches one or more tabs or four or more spaces; because the quantifiers are greedy, a
        /// longer run is taken as a single match.
        /// </summary>
        private static readonly Regex TableSeparation = new Regex(String.Format(@"(\t){{{0},}}|( ){{{1},}}", MinTabCharactersForTableSeperator, MinSpaceCharactersForTableSeperator), RegexOptions.Compiled);

        private static readonly Regex AlphabetRegex = new Regex("[a-zA-Z]", RegexOptions.Compiled);
        private static readonly Regex NumericRegex = new Regex("[0-9]", RegexOptions.Compiled);

        /// <summary>
        /// Returns null when the line has no label/number split; on success the column start is
        /// never null.
        /// </summary>
        public static LineTableComponents IdentifyAndCreateTableComponents(SourceFileLine sourceFileLine)
        {
            var (success, tableLineDescription, tableColumnStartIndex) = IdentifyTableComponents(sourceFileLine.OriginalLine);
            if (!success)
            {
                return null;
            }
            return new LineTableComponents(sourceFileLine, tableLineDescription, tableColumnStartIndex.Value);
        }

        internal static (bool success, string tableLineDescription, int? tableColumnStartIndex) IdentifyTableComponents(string originalLine)
        {
            var lineWithoutLeadingWhitespace = originalLine.TrimStart();
            var tableMatches = TableSeparation.Matches(lineWithoutLeadingWhitespace);
            if (tableMatches.Count == 0)
            {
                return (false, null, null);
            }
            // Separators are tried left to right. The first one wins if it leaves letters before
            // it, at least one digit after it and at most five letters after it. Each rejected
            // separator makes the label grow to take in the text up to the next separator.
            foreach (Match tableMatch in tableMatches)
            {
                var lineDescriptionEndIndex = tableMatch.Index;

                var tableLineDescription = lineWithoutLeadingWhitespace.Substring(0, lineDescriptionEndIndex);
                var numericsAndTableColumns = lineWithoutLeadingWhitespace.Substring(lineDescriptionEndIndex).TrimEnd();
                if (!AlphabetRegex.IsMatch(tableLineDescription))
                {
                    continue;
                }
                if (!NumericRegex.IsMatch(numericsAndTableColumns))
                {
                    continue;
                }
                if (AlphabetRegex.Matches(numericsAndTableColumns).Count > MaxAlphabetsInNumericComponentOfTable)
                {
                    continue;
                }

                var tableColumnsStartIndex = tableMatch.Index;

                // The index was found in the trimmed line, so the stripped leading whitespace is
                // added back. Example: "  Revenue    1,234   5,678" trims to "Revenue    1,234
                // 5,678"; the four spaces match at 7, the three-space gap is no separator, and the
                // result is (true, "Revenue", 9).
                var originalLeadingWhitespaceCount = originalLine.Length - lineWithoutLeadingWhitespace.Length;

                return (true, tableLineDescription, originalLeadingWhitespaceCount + tableColumnsStartIndex);
            }
            return (false, null, null);
        }

        private LineTableComponents(SourceFileLine sourceFileLine, string tableLineDescription, int tableColumnStartIndex)
        {
            SourceFileLine = sourceFileLine;
            LineDescription = tableLineDescription;
            ColumnsStartIndex = tableColumnStartIndex;
        }

        public SourceFileLine SourceFileLine { get; }
        public string LineDescription { get; }
        public List<SourceFileTableValue> ValuesInTableColumns { get; private set; }
        public int ColumnsStartIndex { get; }
        public SourceFileTable SourceFileTable { get; internal set; }

        /// <summary>
        /// Keeps the values whose start index lies past the column start and numbers them 1, 2, 3
        /// as their TableParsedOrder, in the order of SourceFileLine.Values.
        /// </summary>
        internal void SetValuesInTableColumns()
        {
            ValuesInTableColumns = SourceFileLine.Values.Where(v => v.ParsedAtIndex > ColumnsStartIndex).ToList();
            for (int index = 0; index < ValuesInTableColumns.Count; ++index)
            {
                ValuesInTableColumns[index].TableParsedOrder = index + 1;
            }
        }

        public IEnumerable<SourceFileTableValue> GetValuesInColumn(int columnNumber)
        {
            // Filters on the column index reported by each value's CheckIfInTable result; values
            // with no column index are skipped.
            return ValuesInTableColumns.Select(v => (v, columnNumber: v.CheckIfInTable().ColumnIndex)).Where(v => v.columnNumber.HasValue && v.columnNumber.Value == columnNumber).Select(v => v.v);
        }
    }
}
