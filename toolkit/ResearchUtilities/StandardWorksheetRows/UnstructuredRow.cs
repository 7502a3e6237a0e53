/*
 * Models rows outside the working range that fit no other category. It names them with the row
 * convention plus "Unstructured_" and a column-A title with the units trimmed off.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class UnstructuredRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => Unstructured;
        }

        public UnstructuredRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "Unstructured_";
        }

        public static bool IsUnstructuredRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // Rows from the first working range row through the last working row inclusive are
            // never unstructured. Outside that band, a row is unstructured only if it is not a
            // common header, blank, check or section header row, each tested with its own default
            // flags. Subsection rows are not tested here.
            if (rowRange.Row >= standardWorksheet.FirstWorkingRangeRowNumber &&
                rowRange.Row <= standardWorksheet.GetLastWorkingRow().Row)
            {
                return false;
            }
            else if (CommonHeaderRow.IsCommonHeaderRow(rowRange, standardWorksheet))
            {
                return false;
            }
            else if (BlankRow.IsBlankRow(rowRange, standardWorksheet))
            {
                return false;
            }
            else if (CheckRow.IsCheckRow(rowRange, standardWorksheet))
            {
                return false;
            }
            else if (SectionHeaderRow.IsSectionHeaderRow(rowRange, standardWorksheet))
            {
                return false;
            }

            return true;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Example: column A text "Notes, text" with no section header gives
            // "z_ABC_R_Unstructured_SNA_Notes".
            return string.Format("{0}{2}{1}{3}{4}{1}{5}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName,
                TrimRowTitle(true));
        }

        public override RowId CreateRowIdNameStructure() => RowId.UnstructuredRowIdCreator(Csin);
    }
}
