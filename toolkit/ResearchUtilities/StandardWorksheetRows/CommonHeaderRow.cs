/*
 * Models the column header rows at the top of a standard worksheet. A row counts when its name
 * carries the row convention plus "Header_", or, with format checking on, when it lies above the
 * first working range row. It has its own identifier, yet it reports the Unstructured row type and
 * takes its row ID from the unstructured creator.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class CommonHeaderRow : StandardWorksheetRow
    {
        private const string ZNameDescription = "HeaderRow";
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => Unstructured;
        }

        public CommonHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "Header_";
        }

        public static bool IsCommonHeaderRow(
            IRange rowRange,
            StandardWorksheet standardWorksheet,
            bool checkName = true,
            bool checkFormat = true)
        {
            if (checkName &&
                RowIdentifier.RowNameContainsIdentifier(
                    rowRange: rowRange,
                    identifier: standardWorksheet.RowNameStartConvention + "Header_",
                    namesManager: standardWorksheet.WorksheetNamesManager
                ))
            {
                return true;
            }

            // Any row numbered below FirstWorkingRangeRowNumber passes here whatever it contains,
            // so every row above the working range is treated as a header.
            if (checkFormat &&
                rowRange.Row < standardWorksheet.FirstWorkingRangeRowNumber)
            {
                return true;
            }

            return false;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader = null)
        {
            // The tail is always the fixed "HeaderRow" text, so sectionHeader is ignored. Example:
            // "z_ABC_R_Header_HeaderRow".
            return string.Format("{0}{2}{1}{3}{4}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                ZNameDescription);
        }

        public override RowId CreateRowIdNameStructure() => RowId.UnstructuredRowIdCreator(Csin);
    }
}
