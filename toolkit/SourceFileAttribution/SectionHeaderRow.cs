/*
 * Represents a worksheet row that starts a section and decides whether a row is one, either from
 * its range name or from column A's fill color. It also builds the row's Z name from the company
 * prefix, Csin, identifier, section short name and trimmed title.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;

namespace SourceFileAttribution
{
    public class SectionHeaderRow : StandardWorksheetRow
    {
        public override string Identifier { get; }

        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.SectionHeader;

        public SectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet)
            : base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "Section_";
        }

        public static bool IsSectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet, 
            bool checkName = true, 
            bool checkFormat = true)
        {
            // The name check runs first; the color check is reached only when the name does not
            // match or name checking is turned off.
            if (checkName && RowIdentifier.RowNameContainsIdentifier(rowRange, standardWorksheet.RowNameStartConvention 
                + "Section_", standardWorksheet.WorksheetNamesManager))
            {
                return true;
            }

            if (checkFormat && ColumnAHasHeaderFormatting(rowRange))
            {
                return true;
            }
            return false;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // A null header writes "SNA"; e.g. prefix "P", Csin "C1", identifier "W_Section_" and
            // trimmed title "Rev" give "PC1_W_Section_SNA_Rev".
            return $"{CompanySpecificNamePrefix}{Csin}{"_"}{Identifier}{(sectionHeader == null? "SNA" : sectionHeader.ShortName)}" +
                $"{"_"}{TrimRowTitle(false)}";
        }

        private static bool ColumnAHasHeaderFormatting(IRange rowRange)
        {
            // Only the cell in column 1 of the row is checked, compared as ARGB integers.
            return rowRange.Worksheet.GetCell(rowRange.Row, 1).InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb();
        }

        public override RowId CreateRowIdNameStructure()
        {
            return RowId.SectionRowIdCreator(Csin);
        }

    }
}
