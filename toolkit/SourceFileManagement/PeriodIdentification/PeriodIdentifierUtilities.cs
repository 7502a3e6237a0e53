/*
 * Finds reporting-period mentions such as quarters, halves and fiscal years in free text. Five
 * regexes built from the shared pattern strings are each run over the text, and each match becomes
 * a period type, period number and year. An invalid type and number pair is reduced to its year
 * alone, and all results go into one set. Each pattern has to start and end at whitespace or at an
 * end of the string, so a token joined to other characters is not matched. When more than one
 * period is found, any period whose identifier sits inside a longer identifier is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceFileManagement.PeriodIdentification
{
	public static class PeriodIdentifierUtilities
	{
		/// <summary>
		/// Two-digit years are limited to 00–49 and four-digit years to 2000–2049, so "55" or
		/// "2055" is never read as a year.
		/// </summary>
		public static readonly string YearRange2Digits00To49Pattern = "0[0-9]|1[0-9]|2[0-9]|3[0-9]|4[0-9]";
		public static readonly string YearRange4Digits2000To2049Pattern = "20(" + YearRange2Digits00To49Pattern + ")";
		public static readonly string PeriodTypeIdentifierPattern = "Q|H|FY|Y";
		public static readonly string PeriodNumberIdentifierPattern = "[1-4]";
		public static readonly string OptionalPeriodPostFix = "A|E";
		public static readonly string Quarter = "quarter|qtr|q";
		public static readonly string First = "first|1st";
		public static readonly string Second = "second|2nd";
		public static readonly string Third = "third|3rd";
		public static readonly string Fourth = "fourth|4th";

		// e.g. Q1 2020, H2'20, FY2020E
		public static readonly Regex PeriodTypeThenNumberThenOptionalYearRegex = new Regex(
			"(?<=^|\\s)(?<PeriodType>" + PeriodTypeIdentifierPattern + ")(?<PeriodNumber>" + PeriodNumberIdentifierPattern + ")?(" + OptionalPeriodPostFix + ")?" +
			"((-|'|/|\\s)?((?<Year4Digits>" + YearRange4Digits2000To2049Pattern + ")|(?<Year2Digits>" + YearRange2Digits00To49Pattern + ")))?" +
			"(" + OptionalPeriodPostFix + ")?(?=\\s|$)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		// e.g. 1Q20, 2H 2020
		public static readonly Regex PeriodNumberThenTypeThenOptionalYearRegex = new Regex(
			"(?<=^|\\s)(?<PeriodNumber>" + PeriodNumberIdentifierPattern + ")(?<PeriodType>" + PeriodTypeIdentifierPattern + ")" +
			"((-|/|\\s|')?((?<Year4Digits>" + YearRange4Digits2000To2049Pattern + ")|(?<Year2Digits>" + YearRange2Digits00To49Pattern + ")))?" +
			"(" + OptionalPeriodPostFix + ")?(?=\\s|$)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		// e.g. 2020Q1, 20H2
		public static readonly Regex YearThenPeriodTypeThenOptionalPeriodNumberRegex = new Regex(
			"(?<=^|\\s)((?<Year4Digits>" + YearRange4Digits2000To2049Pattern + ")|(?<Year2Digits>" + YearRange2Digits00To49Pattern + "))" +
			"(?<PeriodType>" + PeriodTypeIdentifierPattern + ")(?<PeriodNumber>" + PeriodNumberIdentifierPattern + ")?" +
			"(" + OptionalPeriodPostFix + ")?(?=\\s|$)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		// e.g. 2020A, 20E
		public static readonly Regex YearThenPeriodPostFix = new Regex(
			"(?<=^|\\s)((?<Year4Digits>" + YearRange4Digits2000To2049Pattern + ")|(?<Year2Digits>" + YearRange2Digits00To49Pattern + "))" +
			"(" + OptionalPeriodPostFix + ")(?=\\s|$)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		// e.g. first quarter, 3rd qtr, quarter 2
		public static readonly Regex DescriptiveQuarterRegex = new Regex(
			"(?<!(last|prior)\\s)(?<=^|\\s)(((?<PeriodNumberName>" + First + "|" + Second + "|" + Third + "|" + Fourth + ")" +
			"|(?<PeriodNumber>" + PeriodNumberIdentifierPattern + "))(?:-|\\s))?" +
			"(?<PeriodType>" + Quarter + ")((?:-|\\s)?(?<PeriodNumber>" + PeriodNumberIdentifierPattern + "))?(?=\\s|$)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public static HashSet<IdentifiedPeriod> GetIdentifiedPeriods(string text)
		{
			var periods = new HashSet<IdentifiedPeriod>();
			GetIndentifiedPeriodsByRegex(PeriodTypeThenNumberThenOptionalYearRegex, text).ToList().ForEach(p => periods.Add(p));
			GetIndentifiedPeriodsByRegex(PeriodNumberThenTypeThenOptionalYearRegex, text).ToList().ForEach(p => periods.Add(p));
			GetIndentifiedPeriodsByRegex(YearThenPeriodTypeThenOptionalPeriodNumberRegex, text).ToList().ForEach(p => periods.Add(p));
			GetIndentifiedPeriodsByRegex(YearThenPeriodPostFix, text).ToList().ForEach(p => periods.Add(p));
			GetIndentifiedPeriodsByRegex(DescriptiveQuarterRegex, text).ToList().ForEach(p => periods.Add(p));

			// Consolidation needs at least two periods to compare, so an empty set or a single
			// period is returned as it is.
			if (periods.Count > 1)
			{
				ConsolidatePeriods(periods);
			}
			return periods;
		}

		// Drop periods whose identifier is contained in the identifier of a more specific period
		private static void ConsolidatePeriods(HashSet<IdentifiedPeriod> periods)
		{
			// A snapshot of every identifier is taken so that each period is compared with all
			// periods found, including ones that are removed later.
			var identifiers = new HashSet<string>(periods.Select(p => p.Identifier));
			var periodsToRemove = new List<IdentifiedPeriod>();
			foreach (var period in periods)
			{
				// Every period passes this test except one that has a number but neither a year
				// nor a type.
				if (period.PeriodNumber == null || period.Year != null || period.PeriodType != null)
				{
					// Containment must be strict: a period is dropped only when a different,
					// longer identifier includes its own.
					if (identifiers.Any(identifier => identifier.Contains(period.Identifier) && identifier != period.Identifier))
					{
						periodsToRemove.Add(period);
					}
				}
			}

			// Removals are gathered first, because removing from a HashSet while enumerating it
			// throws InvalidOperationException.
			foreach (var period in periodsToRemove)
			{
				periods.Remove(period);
			}
		}

		private static IEnumerable<IdentifiedPeriod> GetIndentifiedPeriodsByRegex(Regex regex, string text)
		{
			var matches = regex.Matches(text);
			foreach (Match match in matches)
			{
				var periodType = GetPeriodTypeFromMatch(match);
				var periodNumber = GetPeriodNumberFromMatch(match);
				// For "H3 2020" the type is H and the number is 3, which fails validation. Both
				// are cleared, and the year 2020 is still kept.
				if (!ValidatePeriodTypeAndNumber(periodType, periodNumber))
				{
					periodType = null;
					periodNumber = null;
				}
				var year = GetYearFromMatch(match);
				// Results are yielded lazily, and each call site materialises them with ToList.
				yield return new IdentifiedPeriod(periodType, periodNumber, year);
			}
		}

		private static string GetPeriodTypeFromMatch(Match match)
		{
			var periodTypeGroup = match.Groups["PeriodType"];
			// The type is upper-cased so that later comparisons ignore case; for example, "qtr"
			// becomes "QTR".
			var periodType = periodTypeGroup.Success ? periodTypeGroup.Value.ToUpper() : null;

			// A year without a period type is a fiscal year
			if (periodType == null)
			{
				var year2DigitsGroup = match.Groups["Year2Digits"];
				var year4DigitsGroup = match.Groups["Year4Digits"];
				if (year2DigitsGroup != null || year4DigitsGroup != null)
				{
					periodType = "FY";
				}
			}

			// "Y" is normalised to "FY". For quarter words, "QTR" lower-cases to "qtr", which is a
			// substring of the Quarter pattern string, so it becomes "Q".
			if (periodType == "Y")
			{
				periodType = "FY";
			}
			else if (periodType != null && Quarter.Contains(periodType.ToLower()))
			{
				periodType = "Q";
			}
			return periodType;
		}

		private static string GetPeriodNumberFromMatch(Match match)
		{
			var periodNumberGroup = match.Groups["PeriodNumber"];
			var periodNumber = periodNumberGroup.Success ? periodNumberGroup.Value : null;
			var periodNumberNameGroup = match.Groups["PeriodNumberName"];
			var periodNumberName = periodNumberNameGroup.Success ? periodNumberNameGroup.Value : null;

			if (periodNumberName == null)
			{
				return periodNumber;
			}

			periodNumberName = periodNumberName.ToLower();
			string periodNumberFromName;
			// Each check looks for the name inside the alternation strings; for example, "3rd" is
			// found in "third|3rd", which gives "3".
			if (First.Contains(periodNumberName))
			{
				periodNumberFromName = "1";
			}
			else if (Second.Contains(periodNumberName))
			{
				periodNumberFromName = "2";
			}
			else if (Third.Contains(periodNumberName))
			{
				periodNumberFromName = "3";
			}
			else if (Fourth.Contains(periodNumberName))
			{
				periodNumberFromName = "4";
			}
			else
			{
				throw new ArgumentException("An unexpected PeriodNumberName was encountered: " + periodNumberName);
			}

			// A name alone, as in "third quarter", gives "3". A name followed by the same digit,
			// as in "first quarter 1", keeps "1".
			if (periodNumber == null)
			{
				return periodNumberFromName;
			}

			// Conflicting period numbers cannot be resolved
			return periodNumber == periodNumberFromName ? periodNumber : null;
		}

		private static bool ValidatePeriodTypeAndNumber(string type, string number)
		{
			// int.Parse cannot fail here, because the number group matches only one digit from 1
			// to 4. A half is valid only as 1 or 2.
			if (type == "H" && number != null && int.Parse(number) > 2)
			{
				return false;
			}
			if (type == "FY" && number != null)
			{
				return false;
			}
			// A number cannot stand without a type, so it is rejected when the type is null.
			if (type == null && number != null)
			{
				return false;
			}
			return true;
		}

		private static string GetYearFromMatch(Match match)
		{
			var year2DigitsGroup = match.Groups["Year2Digits"];
			var year4DigitsGroup = match.Groups["Year4Digits"];

			// When no year was captured, the result is null.
			if (!year2DigitsGroup.Success && !year4DigitsGroup.Success)
			{
				return null;
			}
			if (year2DigitsGroup.Success && year4DigitsGroup.Success)
			{
				return null;
			}

			if (year2DigitsGroup.Success)
			{
				// The value is parsed to an int and padded back to two digits; for example, "05"
				// gives 5, then "5", then "05", then "2005", and "20" gives "2020".
				var year = int.Parse(year2DigitsGroup.Value).ToString();
				var paddedYear = year.Length == 2 ? year : "0" + year;
				return "20" + paddedYear;
			}
			if (year4DigitsGroup.Success)
			{
				return year4DigitsGroup.Value;
			}
			return null;
		}
	}
}
