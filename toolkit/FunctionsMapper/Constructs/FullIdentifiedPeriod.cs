/*
 * Parses a period header into one fully qualified period and orders periods so they can be sorted
 * and compared with <, >, <= and >=. The constructor fills the period fields only when the trimmed
 * text is identified as exactly one fully qualified period. Otherwise LanvoraFormatPeriod stays
 * null, which TryParse reports as failure. Equality and hashing use only the identified period, so
 * headers written differently but naming the same period are equal.
 */
using System;
using System.Linq;
using SourceFileManagement.PeriodIdentification;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// A period header of a custom model (e.g. "Q1-2024", "1Q24", "FY2023", "2023A") read as one fully qualified Lanvora period.
    /// Periods order by the end of the period, then by its length: Q1, Q2, H1, Q3, Q4, H2, FY.
    /// </summary>
    public class FullIdentifiedPeriod : IComparable<FullIdentifiedPeriod> {
        public FullIdentifiedPeriod(string text) {
            Text = text;
            var periods = string.IsNullOrWhiteSpace(text) ? null : PeriodIdentifierUtilities.GetIdentifiedPeriods(text.Trim());
            if (periods?.Count == 1 && periods.Single().IdentifiedAsFullyQualifiedLanvoraPeriod) {
                var period = periods.Single();
                PeriodType = period.PeriodType;
                Prefix = period.PeriodType + period.PeriodNumber;
                Year = int.Parse(period.Year);
                LanvoraFormatPeriod = period.Identifier;
            }
        }

        public static bool TryParse(string text, out FullIdentifiedPeriod fullIdentifiedPeriod) {
            fullIdentifiedPeriod = new FullIdentifiedPeriod(text);
            if (fullIdentifiedPeriod.LanvoraFormatPeriod == null) {
                fullIdentifiedPeriod = null;
                return false;
            }
            return true;
        }

        public string Text { get; }
        public string LanvoraFormatPeriod { get; }
        /// <summary>
        /// True only when the trimmed header is already written exactly as the identified period,
        /// ignoring case.
        /// </summary>
        public bool IsLanvoraFormatPeriod => LanvoraFormatPeriod != null && string.Equals(Text.Trim(), LanvoraFormatPeriod, StringComparison.OrdinalIgnoreCase);
        public string PeriodType { get; }
        public string Prefix { get; }
        public int Year { get; }

        /// <summary>
        /// The key is (year, last quarter covered, quarters covered). For example, H1 2024 gives
        /// (2024, 2, 2), so it sorts after Q2 2024 (2024, 2, 1) and before Q3 2024 (2024, 3, 1).
        /// Unparsed periods give (0, 0, 0) and sort first.
        /// </summary>
        private (int year, int endQuarter, int quarters) SortKey {
            get {
                if (Prefix == null) {
                    return (0, 0, 0);
                }
                // Prefix is PeriodType plus PeriodNumber, so "Q3" gives 3. Any type other than Q
                // or H falls to the default branch and is ranked as a full year.
                int number = Prefix.Length > 1 && char.IsDigit(Prefix[1]) ? Prefix[1] - '0' : 0;
                switch (PeriodType) {
                    case "Q": return (Year, number, 1);
                    case "H": return (Year, number * 2, 2);
                    default: return (Year, 4, 4);
                }
            }
        }

        public int CompareTo(FullIdentifiedPeriod other) => other is null ? 1 : SortKey.CompareTo(other.SortKey);

        /// <summary>
        /// Two unparsed periods are equal whatever their text, since both have a null
        /// LanvoraFormatPeriod.
        /// </summary>
        public override bool Equals(object obj) => obj is FullIdentifiedPeriod other && LanvoraFormatPeriod == other.LanvoraFormatPeriod;

        public override int GetHashCode() => LanvoraFormatPeriod?.GetHashCode() ?? 0;

        public override string ToString() => LanvoraFormatPeriod ?? Text;

        public static bool operator <(FullIdentifiedPeriod left, FullIdentifiedPeriod right) => Comparer(left, right) < 0;
        public static bool operator >(FullIdentifiedPeriod left, FullIdentifiedPeriod right) => Comparer(left, right) > 0;
        public static bool operator <=(FullIdentifiedPeriod left, FullIdentifiedPeriod right) => Comparer(left, right) <= 0;
        public static bool operator >=(FullIdentifiedPeriod left, FullIdentifiedPeriod right) => Comparer(left, right) >= 0;

        /// <summary>
        /// Null sorts below any period and equals null, so the operators accept null on either
        /// side.
        /// </summary>
        private static int Comparer(FullIdentifiedPeriod left, FullIdentifiedPeriod right) => left is null ? (right is null ? 0 : -1) : left.CompareTo(right);
    }
}
