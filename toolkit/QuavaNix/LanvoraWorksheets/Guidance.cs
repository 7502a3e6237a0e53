/*
 * Describes the optional "Guidance" worksheet, whose row names start with "GD_".
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class Guidance : LanvoraWorksheet
    {
        public Guidance(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Guidance")
        {
        }
        public override bool Required { get; } = LanvoraWorksheetRequired.Guidance;

        public override string RowNameStartConvention => "GD_";
    }
}
