/*
 * Describes the required "Front Page" worksheet, whose row names start with "FP_".
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class FrontPage : LanvoraWorksheet
    {
        public override bool Required { get; } = LanvoraWorksheetRequired.FrontPage;

        public FrontPage(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Front Page")
        {
        }

        public override string RowNameStartConvention => "FP_";
    }
}
