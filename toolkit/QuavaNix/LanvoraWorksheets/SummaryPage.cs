/*
 * The "Summary Page" worksheet: it reads WS.* names when ExpectWsNames is true and falls back to
 * its older SP_ names when it is false.
 */
using QuavaNix.Construct;

namespace QuavaNix.LanvoraWorksheets
{
    public class SummaryPage : SpecialStandardWorksheet
    {
        public SummaryPage(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, "Summary Page")
        {
        }

        public override bool Required { get; } = LanvoraWorksheetRequired.SummaryPage;

        #region Worksheet Identification Cells/Ranges

        public override string ColumnHeaderName => ExpectWsNames ? base.ColumnHeaderName : "SP_Common_ColumnHeader";
        /// <summary>
        /// Under the older names there is no row-title column name, so this gives null.
        /// </summary>
        public override string RowTitleColumnName => ExpectWsNames ? base.RowTitleColumnName : null;
        /// <summary>
        /// The working rows end at the worksheet's last row, so both names point to the same range.
        /// </summary>
        public override string LastWorkingRowName => LastRowName;

        public override string LastRowName => ExpectWsNames ? base.LastRowName : "SP_Section_LastRow";

        public override string RowNameStartConvention => "SP_";

        #endregion Worksheet Identification Cells/Ranges
    }
}
