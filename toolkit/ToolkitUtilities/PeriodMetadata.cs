/*
 * An immutable value that holds, for one worksheet, the names of its column-header, period-days
 * and quarter-end-date rows. The last two default to null for sheets that lack those rows.
 */
namespace ToolkitUtilities
{
    public struct PeriodMetadataStruct
    {
        public string WorksheetName { get; }
        public string ColumnHeaderRowName { get; }
        public string FpDaysRowName { get; }
        public string QEndDateRowName { get; }


        public PeriodMetadataStruct(string worksheetName, string columnHeaderRowName, string fpDaysRowName = null,
                                    string qEndDateRowName = null)
        {
            WorksheetName = worksheetName;
            ColumnHeaderRowName = columnHeaderRowName;
            FpDaysRowName = fpDaysRowName;
            QEndDateRowName = qEndDateRowName;
        }
    }
}
