/*
 * Decides whether two column headers describe the same kind of column. Headers match when their
 * joined descriptions are similar by a Levenshtein-based check and their temporal texts agree on
 * whether any text, years, months and periods are present. They must then agree on the set of
 * months-ended values, where each side's filing period prefix can excuse a differing cumulative
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceFileManagement.Helpers;
using SourceFileManagement.PeriodIdentification;

namespace SourceFileManagement.TableGenerator.Constructs
{
    public class ColumnHeaderInfo
    {
        /// <summary>
        /// Months that a year-to-date column covers for each period prefix, for example Q3 maps to
        /// 9; prefixes not listed never count as cumulative.
        /// </summary>
        private static Dictionary<string, int> PeriodPrefixToExpectedMonthsEndedForCumulativeColumns = new()
        {
            { "Q1", 3 },
            { "Q2", 6 },
            { "Q3", 9 },
            { "Q4", 12 },
            { "H1", 6 },
            { "H2", 12 },
            { "FY", 12 },
        };

        public ColumnHeaderInfo(List<TemporalText> temporalText, List<string> descriptions, string filingPeriod)
        {
            TemporalText = temporalText;
            // Copying into a HashSet drops repeated descriptions and ignores their order.
            Descriptions = new HashSet<string>(descriptions);
            FilingPeriod = filingPeriod;
        }

        public List<TemporalText> TemporalText { get; init; }
        public HashSet<string> Descriptions { get; init; }
        private string FilingPeriod { get; init; }

        public bool IsConsistentWith(ColumnHeaderInfo other) => DescriptionsAreSimilar(other.Descriptions)
            && TemporalTextsAreConsistent(other.TemporalText, other.FilingPeriod);

        private bool TemporalTextsAreConsistent(List<TemporalText> other, string otherFilingPeriod)
        {
            // Each flag requires the one before it, so a mismatch at any level makes the result
            // false.
            bool consistentYears = this.TemporalText.Any() == other.Any()
                && this.TemporalText.Any(t => t.ParsedYears.Any()) == other.Any(t => t.ParsedYears.Any());
            bool consistentMonths = consistentYears
                && this.TemporalText.Any(t => t.ParsedMonths.Any()) == other.Any(t => t.ParsedMonths.Any());
            bool consistentPeriods = consistentMonths
                && this.TemporalText.Any(t => t.ParsedPeriods.Any()) == other.Any(t => t.ParsedPeriods.Any());
            return consistentPeriods && MonthsEndedAreConsistent(other, otherFilingPeriod);
        }

        private bool MonthsEndedAreConsistent(List<TemporalText> other, string otherFilingPeriod)
        {
            // A missing filing period on either side means no match rather than an exception.
            if (string.IsNullOrEmpty(this.FilingPeriod) || string.IsNullOrEmpty(otherFilingPeriod))
                return false;
            if (otherFilingPeriod.Length < 2)
                throw new ArgumentException("Expected a valid filing period", nameof(otherFilingPeriod));
            var filingPeriodPrefix = this.FilingPeriod[..2];
            var monthsEndedThis = new HashSet<int>(this.TemporalText.SelectMany(t => t.ParsedPeriodMonthsEnded));
            var otherFilingPeriodPrefix = otherFilingPeriod[..2];
            var monthsEndedOther = new HashSet<int>(other.SelectMany(t => t.ParsedPeriodMonthsEnded));
            // note Count-based and Contains-based checks are ordered with the assumption
            // that comparison is typically done with the primary header being the current header,
            // and comparison is done against the original page header that generated the rule
            if (monthsEndedThis.Count != monthsEndedOther.Count)
                return false;
            // Example: this period Q3 with months {3, 9} against H1 with {3, 6}. 3 matches
            // directly, and 9 is Q3's cumulative value while 6 is H1's, so the headers are
            // consistent. Equal counts plus this loop make the sets match up to that substitution;
            // two empty sets pass.
            foreach (var m in monthsEndedThis)
                if (!monthsEndedOther.Contains(m))
                    if (MonthsEndedRefersToPeriodCumulativeColumn(m, filingPeriodPrefix) && monthsEndedOther.Any(v => MonthsEndedRefersToPeriodCumulativeColumn(v, otherFilingPeriodPrefix)))
                    {
                        // no-op, since matching mapping
                    }
                    else
                        return false;
            return true;
        }

        public static bool MonthsEndedRefersToPeriodCumulativeColumn(int monthsEnded, string filingPeriodPrefix) =>
            PeriodPrefixToExpectedMonthsEndedForCumulativeColumns.TryGetValue(filingPeriodPrefix, out var lookup)
            && monthsEnded == lookup;

        private bool DescriptionsAreSame(HashSet<string> otherDescriptions) => Descriptions.SetEquals(otherDescriptions);

        private bool DescriptionsAreSimilar(HashSet<string> otherDescriptions)
        {
            // The sets are joined with spaces into single strings before the fuzzy comparison.
            var thisDescriptionsString = string.Join(" ", Descriptions);
            var otherDescriptionsString = string.Join(" ", otherDescriptions);
            return FuzzyMatchingHelper.AreFilingDescriptionsSimilarByLevenshtein(thisDescriptionsString, otherDescriptionsString);
        }
    }
}
