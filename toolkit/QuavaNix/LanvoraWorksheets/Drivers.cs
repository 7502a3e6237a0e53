/*
 * Describes the optional Drivers worksheet. When ExpectWsNames is false, it falls back to fixed
 * "DW_" range names and has no row-title column. Its last working row is always the same as its
 * last row.
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class Drivers : SpecialStandardWorksheet
    {
        public Drivers(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Drivers")
        {
        }

        public override bool Required { get; } = LanvoraWorksheetRequired.Drivers;

        #region Worksheet Identification Cells/Ranges

        public override string ColumnHeaderName => ExpectWsNames ? base.ColumnHeaderName : "DW_Common_ColumnHeader";
        public override string RowTitleColumnName => ExpectWsNames ? base.RowTitleColumnName : null;
        public override string LastWorkingRowName => LastRowName;

        public override string LastRowName => ExpectWsNames ? base.LastRowName : "DW_Section_LastRow";

        public override string RowNameStartConvention => "DW_";

        #endregion Worksheet Identification Cells/Ranges
    }
}
