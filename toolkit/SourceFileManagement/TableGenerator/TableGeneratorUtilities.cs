/*
 * Maps source files to their local JSON result path, loads those result files, and supplies the
 * year, month, period and date patterns used to read table headers. The year patterns are built
 * once from a window of years around the current year when the type is initialised.
 * GetYearsFromText first tries to parse the whole text as a date, then falls back to the
 * multi-year pattern and keeps only an ascending run of years.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ResearchUtilities.MiscUtilities;
using Serilog;
using SourceFileManagement.TableGenerator.Constructs;

// ReSharper disable InconsistentNaming
namespace SourceFileManagement.TableGenerator
{
    public static class TableGeneratorUtilities
    {
        public const string ResultFileSuffix = ".tommy.json";
        public const string XpathSeparator = "::";

        public static readonly List<int> AcceptableNumberOfValueColumns = new List<int> { 2, 4 };

        /// <summary>
        /// Keys are the only part GetLocalResultFilePath consults; lookup is case-sensitive, so
        /// ".HTM" is rejected.
        /// </summary>
        public static readonly Dictionary<string, string> BaseSourceFileToTableGeneratorMap
            = new Dictionary<string, string>
            {
                // textract
                { ".txt", Constructs.TableGenerator.Textract.GetEnumDescription() },
                // htm
                { ".htm", Constructs.TableGenerator.Html.GetEnumDescription() },
                // html
                { ".html", Constructs.TableGenerator.Html.GetEnumDescription() },
            };

        public static string GetLocalResultFilePath(string sourceFilePath)
        {
            var pathExtension = Path.GetExtension(sourceFilePath);

            if (!BaseSourceFileToTableGeneratorMap.Keys.Contains(pathExtension))
            {
                throw new ArgumentException($"Not valid txtFilePath: {sourceFilePath}");
            }

            // replace the file's extension with .tommy.json
            return sourceFilePath.Substring(0, sourceFilePath.Length - pathExtension.Length) + ResultFileSuffix;
        }

        public static TableGeneratorResult DeserializeResultFile(string resultFilePath, ILogger logger = null)
        {
            // A missing file is treated as no result rather than an error.
            if (!File.Exists(resultFilePath))
            {
                return null;
            }

            try
            {
                var initResult = JsonConvert.DeserializeObject<TableGeneratorResult>(
                    File.ReadAllText(resultFilePath)
                );

                // If even one table lacks an index, every table is renumbered 1, 2, 3… in list
                // order, overwriting any indices already present.
                if (initResult.Tables.Any(t => !t.TableIndex.HasValue))
                {
                    var currTableIndex = 1;
                    foreach (var resultTable in initResult.Tables)
                    {
                        resultTable.TableIndex = currTableIndex++;
                    }
                }

                return initResult;
            }
            catch (Exception e)
            {
                // An unreadable file is deleted so a later run does not keep failing on it;
                // callers see the same null as for a missing file.
                File.Delete(resultFilePath);
                logger?.Warning(e, 
                    "Unexpected exception occurred while deserializing TOM at: {resultFilePath}. Local file has " 
                    + "been deleted.",
                    resultFilePath);

                return null;
            }
        }
        
        /// <summary>
        /// Covers the current year Y from Y-5 through Y+1; being static, the window is fixed for
        /// the life of the process.
        /// </summary>
        private static readonly IEnumerable<int> AcceptableYears = Enumerable.Range(DateTime.Now.Year - 5, 7); // 5 years behind, 1 year ahead
        
        private static readonly string YearsRange = string.Join<int>("|", AcceptableYears);
        /// <summary>
        /// Two-digit forms are the last two characters of each year.
        /// </summary>
        private static readonly string ShortYearsRange = string.Join("|", AcceptableYears.Select(d => d.ToString().Substring(2)));

        public static readonly Regex YearRegex = new Regex("\\b(" + YearsRange + ")(?!\\d)", RegexOptions.Compiled);
        public static readonly Regex ShortYearRegex = new Regex("(" + ShortYearsRange + ")(?!\\d)\\b", RegexOptions.Compiled);
        /// <summary>
        /// Matches a four-digit year, or a two-digit year only when it directly follows a
        /// four-digit year plus "/" or the lowercase "ytd-"; the lookbehind keeps that prefix out
        /// of the match value.
        /// </summary>
        public static readonly Regex MultipleYearsRegex = new Regex(
            "\\b("
                + "(?:" + YearsRange + ")"
                + "|"
                + "(?<=(?:(?:" + YearsRange + ")/)|(?:ytd-))" 
                    + "(?:" + $"{ShortYearsRange}" + ")"
            + ")"
            + "(?!\\d)",
            RegexOptions.Compiled);

        /// <summary>
        /// No IgnoreCase is set, so only lowercase month names match; each must start the text or
        /// follow whitespace and be followed by an optional period then whitespace, a digit or the
        /// end.
        /// </summary>
        public static readonly Regex MultipleMonthsRegex = new Regex(
            @"(?<=\s+|^)("
            + @"(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|jun(?:e)?|jul(?:y)?|aug(?:ust)?|sep(?:tember)?|sept|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)"
            + @")(?=\.?(?:\s+|\d|$))",
            RegexOptions.Compiled);
        
        /// <summary>
        /// The "weeks" group captures the count as digits or words, e.g. "26-week period ended"
        /// gives "26".
        /// </summary>
        public static readonly Regex WeeksEndedRegex = new Regex(
            @"(?<weeks>13|26|39|52|thirteen|twenty(?:\s?|-)six|thirty(?:\s?|-)nine|fifty(?:\s?|-)two)(?:\s+|\s*-\s*)week(s?)(\s+period)?(\s+ended)?",
            RegexOptions.Compiled | RegexOptions.IgnoreCase
        );

        /// <summary>
        /// The "months" group holds either a number of months or the word "quarter".
        /// </summary>
        public static readonly Regex MonthsEndedRegex = new Regex(
            @"" +
                @"((?<months>3|6|9|12|three|six|nine|twelve)(?:\s+|\s*-\s*)month(s?))" +
            @"|(?<months>quarter)((?:\s+|\s*-\s*)ended)?",
            RegexOptions.Compiled | RegexOptions.IgnoreCase
        );
        
        public static readonly string OptionalPrecedingTokensForYearEnded = @"((fiscal|full)(\s+))";
        public static readonly string NegativeLookbehindTokenForYearEnded = @"([1-4]q|q[1-4])\sof\s";
        
        /// <summary>
        /// The negative lookbehind stops "year" from matching when preceded by a quarter phrase
        /// such as "Q3 of fiscal "; "fiscal year ended" alone still matches.
        /// </summary>
        public static readonly Regex YearEndedRegex = new Regex(
            @"(?<!" + NegativeLookbehindTokenForYearEnded 
                + OptionalPrecedingTokensForYearEnded + "?)" // previous word
            + OptionalPrecedingTokensForYearEnded + "?" // optional: fiscal/full + year
            + @"year(s?)((\s+|(\s*-\s*))ended)?",
            RegexOptions.Compiled | RegexOptions.IgnoreCase
        );
        
        /// <summary>
        /// Matches forms such as "2Q" followed by exactly two digits; the Q must be uppercase.
        /// </summary>
        public static readonly Regex PeriodNumberTypeYearRegex = new Regex(
            @"[1234]Q\d{2}(?!\d)",
            RegexOptions.Compiled
        );

        public static readonly string DateRegexPatternDay = @"(?:0?[1-9]|[12]\d|3[01])";
        public static readonly string DateRegexPatternMonth = @"(?:0?[1-9]|1[0-2])";
        public static readonly string DateRegexPatternYear = $"(?:{string.Join("|", YearsRange, ShortYearsRange)})";
        
        /// <summary>
        /// Accepts four slash-separated orderings with a year from either the four- or two-digit
        /// window; a trailing word boundary keeps longer digit runs from matching.
        /// </summary>
        public static readonly Regex CompleteDateRegex = new Regex(
            $@"(?:{DateRegexPatternMonth}/{DateRegexPatternDay}/{DateRegexPatternYear}|" 
                + $@"{DateRegexPatternDay}/{DateRegexPatternMonth}/{DateRegexPatternYear}|"
                + $@"{DateRegexPatternYear}/{DateRegexPatternMonth}/{DateRegexPatternDay}|"
                + $@"{DateRegexPatternYear}/{DateRegexPatternDay}/{DateRegexPatternMonth})"
                + @"\b",
            RegexOptions.Compiled
        );

        /// <summary>
        /// In these formats "/" stands for the current culture's date separator when parsed with
        /// CurrentCulture.
        /// </summary>
        public static readonly string[] StandardDateFormatsWithYearForParsing =
        {
            @"M/d/yyyy",
            @"M/d/yy",
            @"d/M/yyyy",
            @"d/M/yy",
            @"yyyy/M/d"
        };

        public static readonly string[] StandardDateFormatsWithoutYearForParsing =
        {
            @"M/d",
            @"d/M"
        };

        public static readonly string[] StandardDateFormatsForParsing = StandardDateFormatsWithYearForParsing
            .Concat(StandardDateFormatsWithoutYearForParsing)
            .ToArray();

        /// <summary>
        /// A whole-text date such as "3/31/yyyy" returns just its year, provided that year falls in
        /// the window; partial dates fall through to the regex.
        /// </summary>
        public static List<int> GetYearsFromText(string text)
        {
            // deal with date text
            if (
                DateTime.TryParseExact(
                    text,
                    StandardDateFormatsWithYearForParsing,
                    CultureInfo.CurrentCulture, 
                    DateTimeStyles.None, 
                    out var dateResult)
                && AcceptableYears.Contains(dateResult.Year))
            {
                return new List<int>
                {
                    dateResult.Year
                };
            }

            var yearMatches = MultipleYearsRegex.Matches(text);

            if (yearMatches.Count == 0)
            {
                return new List<int>();
            }

            var matchedYears = new List<int>();

            for (var i = 0; i < yearMatches.Count; i++)
            {
                var yearStr = int.Parse(yearMatches[i].Value.Replace("/", "").Trim());
                // Two-digit values are expanded by the current calendar's two-digit-year rule;
                // four-digit values pass through unchanged.
                var matchedFourDigitYear = CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(yearStr);

                matchedYears.Add(matchedFourDigitYear);
            }

            // keep the first matched year and those directly following the previous match
            return matchedYears.Where(
                (year, i) => i == 0 || year == matchedYears[i - 1] + 1).ToList();
        }

    }
}
