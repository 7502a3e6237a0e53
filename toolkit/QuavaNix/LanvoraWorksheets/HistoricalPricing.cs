/*
 * The "Historical Pricing" worksheet; its rows are named with the "HP_" prefix and it has no
 * working range.
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class HistoricalPricing : LanvoraWorksheet
    {
        public HistoricalPricing(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Historical Pricing")
        {
        }

        public override bool Required { get; } = LanvoraWorksheetRequired.HistoricalPricing;

        public override string RowNameStartConvention => "HP_";
    }
}
