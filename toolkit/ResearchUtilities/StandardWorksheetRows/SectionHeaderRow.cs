/*
 * Models section header rows and decides whether a row is one. A row qualifies by a name carrying
 * the row convention plus "Section_", or by its column A cell having the library's Header interior
 * colour. Both checks are on by default, and either one is enough. Its z-style name ends with the
 * section short name and the cleaned column-A title, and its row ID comes from the RowId section
 * creator.
 */
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;
using static GardaNia.ColorLibrary.LanvoraDefaultInterior;
using GardaNia;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class SectionHeaderRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => SectionHeader;
        }

        public SectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "Section_";
        }

        public static bool IsSectionHeaderRow(
            IRange rowRange,
            StandardWorksheet standardWorksheet,
            bool checkName = true,
            bool checkFormat = true
        )
        {
            if (checkName &&
                RowIdentifier.RowNameContainsIdentifier(
                    rowRange: rowRange,
                    identifier: standardWorksheet.RowNameStartConvention + "Section_",
                    namesManager: standardWorksheet.WorksheetNamesManager
                ))
            {
                return true;
            }

            if (checkFormat &&
                ColumnAHasHeaderFormatting(rowRange))
            {
                return true;
            }

            return false;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            return string.Format("{0}{2}{1}{3}{4}{1}{5}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName,
                TrimRowTitle());
        }

        private static bool ColumnAHasHeaderFormatting(IRange rowRange)
        {
            // Only the row's first cell is inspected, read through the row's own worksheet.
            // Colours are compared as ARGB integers, so alpha must match too.
            return rowRange.Worksheet.GetCell(rowRange.Row, 1)
                .InteriorColor.ToArgb() == Header.ToArgb();
        }

        public override RowId CreateRowIdNameStructure() => RowId.SectionRowIdCreator(Csin);
    }
}
