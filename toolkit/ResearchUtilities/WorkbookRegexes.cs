/*
 * Exposes three patterns, one for Bloomberg-style tickers in text, one for tickers in file names
 * and one for period strings; each property read builds a new Regex.
 */
using System.Text.RegularExpressions;

namespace ResearchUtilities
{
    public static class WorkbookRegexes
    {
        public static Regex BloombergTickerRegex => new Regex(@"((?<=(^| ))([A-Z,\/,\-,\d]){1,} [A-Z]{2}(?=($| )))");
        public static Regex BloombergTickerInFileNameRegex => new Regex(@"((?<= )([A-Z,\.,\-,\d]){1,} [A-Z]{2}(?=($| )))");
        public static Regex PeriodStringRegex => new Regex(@"(((Q[1-4]|H[1-2])[TSC]?-)|(FY[TC]?))\d{4}");
    }
}
