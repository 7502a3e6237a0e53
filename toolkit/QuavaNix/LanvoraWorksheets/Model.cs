/*
 * The "Model" worksheet: it reads WS.* names when ExpectWsNames is true and falls back to its
 * older MO_ names when it is false.
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class Model : SpecialStandardWorksheet
    {
        public Model(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Model")
        {
        }

        public override bool Required { get; } = LanvoraWorksheetRequired.Model;

        #region Worksheet Identification Cells/Ranges

        public override string ColumnHeaderName => ExpectWsNames ? base.ColumnHeaderName : "MO_Common_ColumnHeader";
        public override string RowTitleColumnName => ExpectWsNames ? base.RowTitleColumnName : "MO_Common_Column_A";
        /// <summary>
        /// Here the working rows run down to the worksheet's last row, so both names point to the
        /// same range.
        /// </summary>
        public override string LastWorkingRowName => LastRowName;

        /// <summary>
        /// Under the older names, the last row is MO_Section_LastRow.
        /// </summary>
        public override string LastRowName => ExpectWsNames ? base.LastRowName : "MO_Section_LastRow";

        public override string RowNameStartConvention => "MO_";

        #endregion Worksheet Identification Cells/Ranges
    }
}
