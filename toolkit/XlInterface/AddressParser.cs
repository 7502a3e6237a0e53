using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace XlInterface
{
    /// <summary>
    /// Finds the A1-style references of a formula: full references (with their worksheet and workbook prefix), single cell
    /// addresses, worksheet and file names, and absolute markers. Text inside string literals ("…") is never a reference.
    /// </summary>
    public static class AddressParser
    {
        /// <summary>
        /// The lookbehind succeeds only after an even count of double quotes, i.e. outside string
        /// literals. .NET allows this variable-length lookbehind. In ="A1"&amp;B2 only B2 matches.
        /// </summary>
        private const string OutsideStrings = @"(?<=^(?:[^""]|""[^""]*"")*)";
        /// <summary>
        /// Also skips single-quoted sheet names, so 'x A1'!B2 does not yield A1.
        /// </summary>
        private const string OutsideQuotes = @"(?<=^(?:[^'""]|'[^']*'|""[^""]*"")*)";
        private const string Column = @"\$?[A-Za-z]{1,3}";
        private const string Row = @"\$?[0-9]{1,7}";
        private const string Cell = Column + Row;
        /// <summary>
        /// SingleCellOrLine omits cell:cell, so a range yields its two cells separately.
        /// </summary>
        private const string Area = "(?:" + Cell + "(?::" + Cell + ")?|" + Row + ":" + Row + "|" + Column + ":" + Column + ")";
        private const string SingleCellOrLine = "(?:" + Cell + "|" + Row + ":" + Row + "|" + Column + ":" + Column + ")";
        /// <summary>
        /// Either a quoted name with '' as an escaped quote, or an unquoted name optionally
        /// preceded by [Book].
        /// </summary>
        private const string SheetPrefix = @"(?:'(?:[^']|'')+'|(?:\[[^\]]+\])?[A-Za-z_][\w.]*)!";

        /// <summary>
        /// The look-arounds stop a match from starting or ending inside a longer token. The "(" in
        /// the lookahead excludes function names such as LOG10(.
        /// </summary>
        private static readonly Regex FullReferenceRegex = new Regex(OutsideStrings + @"(?<![\w.$!:'\]])(?:" + SheetPrefix + ")?" + Area + @"(?![\w(!:$.])");
        private static readonly Regex InternalReferenceRegex = new Regex(@"(?<![\w.$!:'\]])" + Area + @"(?![\w(!:$.])");
        private static readonly Regex CellAddressRegex = new Regex(OutsideQuotes + @"(?<![\w.$])" + SingleCellOrLine + @"(?![\w(!.$])");
        private static readonly Regex CellAndRangeAddressRegex = new Regex(OutsideQuotes + @"(?<![\w.$:])" + Area + @"(?![\w(!.$:])");
        private static readonly Regex WorksheetNameRegex = new Regex(OutsideStrings
            + @"(?:(?<='(?:[^'\]]*\])?)(?:[^'\[\]]|'')+(?='!)|(?<=(?:^|[^\w.'\]\\])(?:\[[^\]]+\])?)[A-Za-z_][\w.]*(?=!))");
        private static readonly Regex FilenameRegex = new Regex(@"\[[^\]]+\](?=[^!]*!)");
        /// <summary>
        /// True when the text before the first "!" contains a slash or backslash.
        /// </summary>
        private static readonly Regex ExternalPathRegex = new Regex(@"^[^!]*[\\/][^!]*!");
        private static readonly Regex StringLiteralRegex = new Regex(@"""[^""]*""");
        /// <summary>
        /// The key includes removeDuplicates. Entries are never evicted, and cached lists are
        /// shared by every caller.
        /// </summary>
        private static readonly ConcurrentDictionary<(string, bool), List<Match>> FullReferenceCache = new ConcurrentDictionary<(string, bool), List<Match>>();

        /// <summary>
        /// Matches a whole address that is an entire row or column range (5:5, $C:$D).
        /// </summary>
        public static Regex EntireRowOrColumnRangeRegex { get; } = new Regex("^(?:" + Row + ":" + Row + "|" + Column + ":" + Column + ")$");

        /// <summary>
        /// Matches the column part of a cell address.
        /// </summary>
        public static Regex AbsoluteColumnRegex { get; } = new Regex("[A-Za-z]{1,3}");

        /// <summary>
        /// Matches the row part of a cell address.
        /// </summary>
        public static Regex AbsoluteRowRegex { get; } = new Regex("[0-9]{1,7}");

        /// <summary>
        /// When true, the references found in a formula are kept for the next call with the same formula.
        /// </summary>
        public static bool EnableCaching { get; set; }

        /// <summary>
        /// The references of a formula, each with its worksheet (and workbook) prefix and as a whole range (Sheet1!$A$1:$B$2).
        /// </summary>
        public static IEnumerable<Match> GetFullCellRangeReferences(string formula, bool removeDuplicates = false)
        {
            // Turning caching off does not clear the cache; old entries return when it is turned
            // back on.
            if (!EnableCaching)
            {
                return FindFullCellRangeReferences(formula, removeDuplicates);
            }

            return FullReferenceCache.GetOrAdd((formula, removeDuplicates), key => FindFullCellRangeReferences(key.Item1, key.Item2));
        }

        /// <summary>
        /// The references of a formula that name no worksheet (A1, $A$1:B2); string literals are left out.
        /// </summary>
        public static MatchCollection GetInternalCellRangeReferences(string formula)
        {
            // Literals become spaces of equal length so match indexes stay aligned; in ="ab"&C1,
            // C1 stays at index 6. Null is treated as empty.
            var text = StringLiteralRegex.Replace(formula ?? string.Empty, m => new string(' ', m.Length));
            return InternalReferenceRegex.Matches(text);
        }

        /// <summary>
        /// The single cell addresses of a text ($A$1 and B2 of Sheet1!$A$1:B2); an entire row or column range (5:5, C:C) is one match.
        /// </summary>
        public static IEnumerable<Match> GetCellAddresses(string text)
        {
            return CellAddressRegex.Matches(text).Cast<Match>();
        }

        /// <summary>
        /// The cell and range addresses of a text, without worksheet prefixes (A1, $A$1:$B$2, 5:5).
        /// </summary>
        public static IEnumerable<Match> GetCellAndRangeAddresses(string text)
        {
            return CellAndRangeAddressRegex.Matches(text).Cast<Match>();
        }

        /// <summary>
        /// The worksheet names that prefix references in a text, without quotes, workbook name or '!'.
        /// </summary>
        public static IEnumerable<Match> GetWorksheetNameMatches(string text)
        {
            return WorksheetNameRegex.Matches(text).Cast<Match>();
        }

        /// <summary>
        /// The workbook file names ([Book.xlsx]) that prefix references in a text.
        /// </summary>
        public static IEnumerable<Match> GetFilenameMatches(string text)
        {
            return FilenameRegex.Matches(text).Cast<Match>();
        }

        public static bool HasWorkbookName(string reference)
        {
            return FilenameRegex.IsMatch(reference);
        }

        /// <summary>
        /// Whether a reference names a file by its path ('C:\dir\[Book.xlsx]Sheet1'!A1).
        /// </summary>
        public static bool HasExternalPath(string reference)
        {
            return ExternalPathRegex.IsMatch(reference);
        }

        public static bool IsRowAbsolute(string address)
        {
            // True if a $ precedes a digit anywhere; for a range, either part is enough.
            return Regex.IsMatch(address, @"\$[0-9]");
        }

        public static bool IsColumnAbsolute(string address)
        {
            return Regex.IsMatch(address, @"\$[A-Za-z]");
        }

        /// <summary>
        /// Removes the string literals ("…") of a formula.
        /// </summary>
        public static string RemoveSubStrings(string formula)
        {
            // This shortens the text, so indexes no longer match the original formula.
            return StringLiteralRegex.Replace(formula, string.Empty);
        }

        private static List<Match> FindFullCellRangeReferences(string formula, bool removeDuplicates)
        {
            var matches = FullReferenceRegex.Matches(formula).Cast<Match>();
            return (removeDuplicates ? matches.GroupBy(m => (m.Index, m.Length)).Select(g => g.First()) : matches).ToList();
        }
    }
}
