/*
 * Extracts dates and period lengths from lowercase text: years, month numbers, period lengths in
 * months and identified periods, with each period's year merged into the year list. TryParse wraps
 * the constructor and gives null and false when none of the four lists has anything. Period
 * lengths written in weeks, or as a year-ended phrase, are mapped to 3, 6, 9 or 12 months.
 */
using SourceFileManagement.PeriodIdentification;
using SourceFileManagement.TableGenerator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceFileManagement.TableGenerator.Constructs
{
    public class TemporalText
    {
        public string Text { get; }
        public List<int> ParsedYears { get; }
        public List<int> ParsedMonths { get; }
        public List<int> ParsedPeriodMonthsEnded { get; }
        public List<IdentifiedPeriod> ParsedPeriods { get; }

        public bool HasTemporalInformation => ParsedYears.Any() || ParsedPeriodMonthsEnded.Any() || ParsedMonths.Any() || ParsedPeriods.Any();

        public static bool TryParse(string lowercaseText, out TemporalText result)
        {
            var parsedResult = new TemporalText(lowercaseText);
            if(parsedResult.HasTemporalInformation)
            {
                result = parsedResult;
                return true;
            }
            result = null;
            return false;
        }

        public TemporalText(string lowercaseText)
        {
            Text = lowercaseText;

            // Years, months and period lengths are deduplicated, but ParsedPeriods keeps
            // duplicates.
            ParsedYears = TableGeneratorUtilities.GetYearsFromText(lowercaseText).Distinct().ToList();
            ParsedMonths = GetMonthsWithinText(lowercaseText).Distinct().ToList();
            ParsedPeriodMonthsEnded = GetPeriodMonthsEndedWithinText(lowercaseText).Distinct().ToList();
            ParsedPeriods = PeriodIdentifierUtilities.GetIdentifiedPeriods(lowercaseText).ToList();

            // Each period's Year string must parse as an integer, or int.Parse throws. The list is
            // deduplicated again after this merge.
            ParsedYears.AddRange(
                ParsedPeriods
                    .Select(p => p.Year)
                    .Where(y => y != null)
                    .Select(y => int.Parse(y))
            );
            ParsedYears = ParsedYears.Distinct().ToList();
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// If the whole text parses as one of the standard date formats, only that date's month is
        /// returned. Otherwise each regex match is mapped to the first current-culture month name
        /// whose lowercase form starts with it; for example, "sep" maps to September, 9, under an
        /// English culture. Matches are compared against lowercase names, so uppercase input maps
        /// to nothing, and nothing is added under a culture whose month names don't fit the text.
        /// </summary>
        private List<int> GetMonthsWithinText(string text)
        {
            if (DateTime.TryParseExact(text, TableGeneratorUtilities.StandardDateFormatsForParsing, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsedDate))
            {
                return new List<int>() { parsedDate.Month };
            }
            var result = new List<int>();
            var monthMatches = TableGeneratorUtilities.MultipleMonthsRegex.Matches(text);
            if (monthMatches != null && monthMatches.Count > 0)
            {
                for (var i = 0; i < monthMatches.Count; ++i)
                {
                    if (DateTime.TryParseExact(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames.FirstOrDefault(m => m.ToLower().StartsWith(monthMatches[i].Value)), "MMMM", CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsedMonth))
                    {
                        result.Add(parsedMonth.Month);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns period lengths in months, one entry per match, possibly repeated; the
        /// constructor removes duplicates.
        /// </summary>
        private List<int> GetPeriodMonthsEndedWithinText(string text)
        {
            List<int> possiblePeriods = new List<int>();
            var monthsEndedMatches = TableGeneratorUtilities.MonthsEndedRegex.Matches(text);
            foreach (Match monthsEndedMatch in monthsEndedMatches)
            {
                var monthsString = monthsEndedMatch.Groups["months"]?.Value?.ToLower() ?? string.Empty;
                // A numeric capture is kept as written, such as 9 giving 9, with no range check. A
                // word must be one of those listed; any other capture, including an empty one,
                // throws, so the regex group and this mapping must change together.
                if (int.TryParse(monthsString, out var months))
                {
                    possiblePeriods.Add(months);
                }
                else if (monthsString == "three" || monthsString == "quarter")
                {
                    possiblePeriods.Add(3);
                }
                else if (monthsString == "six")
                {
                    possiblePeriods.Add(6);
                }
                else if (monthsString == "nine")
                {
                    possiblePeriods.Add(9);
                }
                else if (monthsString == "twelve")
                {
                    possiblePeriods.Add(12);
                }
                else
                {
                    throw new NotImplementedException("The MonthsEndedRegex months capture group was expanded, but not handled in GetPeriodMonthsEndedWithinText.");
                }
            }

            var weeksEndedMatches = TableGeneratorUtilities.WeeksEndedRegex.Matches(text);
            foreach (Match weeksEndedMatch in weeksEndedMatches)
            {
                var weeksString = weeksEndedMatch.Groups["weeks"]?.Value?.ToLower() ?? string.Empty;
                // Numeric weeks map only for 13, 26, 39 and 52, giving 3, 6, 9 and 12 months. Any
                // other number is skipped without an error, unlike an unknown word, which throws.
                if (int.TryParse(weeksString, out var weeks))
                {
                    if (weeks == 13)
                    {
                        possiblePeriods.Add(3);
                    }
                    else if (weeks == 26)
                    {
                        possiblePeriods.Add(6);
                    }
                    else if (weeks == 39)
                    {
                        possiblePeriods.Add(9);
                    }
                    else if (weeks == 52)
                    {
                        possiblePeriods.Add(12);
                    }
                }
                else if (weeksString == "thirteen")
                {
                    possiblePeriods.Add(3);
                }
                else if (weeksString == "twenty-six" || weeksString == "twenty six" || weeksString == "twentysix")
                {
                    possiblePeriods.Add(6);
                }
                else if (weeksString == "thirty-nine" || weeksString == "thirty nine" || weeksString == "thirtynine")
                {
                    possiblePeriods.Add(9);
                }
                else if (weeksString == "fifty-two" || weeksString == "fifty two" || weeksString == "fiftytwo")
                {
                    possiblePeriods.Add(12);
                }
                else
                {
                    throw new NotImplementedException("The WeeksEndedRegex weeks capture group was expanded, but not handled in GetPeriodMonthsEndedWithinText.");
                }
            }

            // A year-ended phrase adds 12 just once, however many times it matches.
            if (TableGeneratorUtilities.YearEndedRegex.IsMatch(text))
            {
                possiblePeriods.Add(12);
            }

            return possiblePeriods;
        }
    }
}
