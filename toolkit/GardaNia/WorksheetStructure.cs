/*
 * Gathers the string constants for worksheet-scoped defined names that describe a sheet: its name,
 * its type and its last row. They also cover a working range with its type, bounds, period index
 * row, row title index column and period metadata. The constants are only the keys; nothing here
 * reads or writes them.
 */
namespace GardaNia
{
    public static partial class LanvoraNames
    {
        /// <summary>
        /// Worksheet-scoped names ('Sheet'!WS.…) that describe a worksheet's structure: its Lanvora name and type, and its working range.
        /// </summary>
        public static class WorksheetStructure
        {
            public const string LanvoraName = "WS.LanvoraName";
            public const string WorksheetType = "WS.WorksheetType";
            /// <summary>
            /// This is "WS.LastRow". WorkingRange.LastRow is the different name
            /// "WS.WorkingRange.LastRow", and inside WorkingRange an unqualified LastRow resolves
            /// to that nested one.
            /// </summary>
            public const string LastRow = "WS.LastRow";

            public static class WorksheetTypes
            {
                public const string Supplemental = "Supplemental";
                public const string SummaryPage = "Summary Page";
            }

            public static class WorkingRange
            {
                public const string HasWorkingRange = "WS.WorkingRange.HasWorkingRange";
                public const string WorkingRangeType = "WS.WorkingRange.Type";
                public const string FirstRow = "WS.WorkingRange.FirstRow";
                public const string LastRow = "WS.WorkingRange.LastRow";
                public const string FirstColumn = "WS.WorkingRange.FirstColumn";
                public const string LastColumn = "WS.WorkingRange.LastColumn";
                public const string PeriodColumnIndexRow = "WS.WorkingRange.PeriodColumnIndexRow";
                public const string RowTitleIndexColumn = "WS.WorkingRange.RowTitleIndexColumn";

                public static class WorkingRangeTypes
                {
                    public const string Standard = "Standard";
                }

                /// <summary>
                /// PeriodMetadata is nested in WorkingRange, but its strings begin
                /// "WS.PeriodMetadata." and not "WS.WorkingRange.", so the string prefixes do not
                /// follow the class nesting.
                /// </summary>
                public static class PeriodMetadata
                {
                    public const string PeriodDays = "WS.PeriodMetadata.PeriodDays";
                    public const string PeriodEndDate = "WS.PeriodMetadata.PeriodEndDate";
                    public const string PeriodAnnotation = "WS.PeriodMetadata.PeriodAnnotation";
                }
            }
        }
    }
}
