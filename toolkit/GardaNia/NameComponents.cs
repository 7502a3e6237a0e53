/*
 * Holds the string pieces used in names: an underscore separator, the codes that can open a name,
 * and the words that mark a row's type. The separator is given both as a string and as a char, for
 * concatenation and for char-based splitting.
 */
namespace GardaNia { public static partial class LanvoraNames
{
    public static class NameComponents
    {
        public const string Separator = "_";
        public const char SeparatorChar = '_';

        public static class RowStartComponents
        {
            /// <summary>
            /// Start codes are either a single lowercase letter or a two-letter uppercase code, and
            /// each is kept exactly as written.
            /// </summary>
            public const string RowId = "y";
            public const string ZName = "z";
            public const string Custom = "a";
            public const string Model = "MO";
            public const string FrontPage = "FP";
            public const string SummaryPage = "SP";
            public const string Guidance = "GD";
            public const string HistoricalPricing = "HP";
            public const string UpdateLog = "UL";
            public const string Drivers = "DW";
        }

        public static class RowTypeComponents
        {
            public const string SectionHeader = "Section";
            public const string SubsectionHeader = "SubSection";
            public const string Check = "Checks";
            public const string Blank = "Blank";
            public const string Data = "Data";
            public const string Unstructured = "Unstructured";
        }
    }
}
}
