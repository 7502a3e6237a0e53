/*
 * Models an ordinary data row, which is recognised by elimination. Its z-style name uses the bare
 * row convention instead of an identifier. Its title drops any text after the last comma.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class DataRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => Data;
        }

        public DataRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {

        }

        /// <summary>
        /// Both flags go to every detector except the subsection one, which always checks names
        /// only. With the defaults, blank, check, header and section rows are spotted by format
        /// alone. The first detector that matches makes the result false.
        /// </summary>
        public static bool IsDataRow(
            IRange rowRange,
            StandardWorksheet standardWorksheet,
            bool checkName = false,
            bool checkFormat = true)
        {
            // Updatd to account for CheckRows & BlankRows which contain rows that can be on the row directly beneath a header
            return !BlankRow.IsBlankRow(rowRange, standardWorksheet, checkName, checkFormat)
                && !CheckRow.IsCheckRow(rowRange, standardWorksheet, checkName, checkFormat)
                && !CommonHeaderRow.IsCommonHeaderRow(rowRange, standardWorksheet, checkName, checkFormat)
                && !SectionHeaderRow.IsSectionHeaderRow(rowRange, standardWorksheet, checkName, checkFormat)
                && !SubsectionHeaderRow.IsSubsectionHeaderRow(rowRange, standardWorksheet);
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Example: column A text "Revenue, USD m" under section "S1" gives
            // "z_ABC_R_S1_Revenue".
            return string.Format("{0}{2}{1}{3}{4}{1}{5}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                WorksheetSpecificRowConvention,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName,
                TrimRowTitle(true));
        }

        public override RowId CreateRowIdNameStructure() => RowId.DataRowIdCreator(Csin);
    }
}
