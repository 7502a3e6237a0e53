/*
 * The "Update Log" worksheet; its rows are named with the "UL_" prefix and it has no working
 * range.
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class UpdateLog : LanvoraWorksheet
    {
        public UpdateLog(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Update Log")
        {
        }

        public override bool Required { get; } = LanvoraWorksheetRequired.UpdateLog;

        public override string RowNameStartConvention => "UL_";
    }
}
