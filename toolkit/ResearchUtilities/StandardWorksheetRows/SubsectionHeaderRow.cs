/*
 * Models subsection header rows, which are recognised only by a row name carrying the row
 * convention plus "SubSection_". There is no formatting test and no flag to switch detection. Its
 * z-style name follows the section header pattern, with the section short name and the cleaned
 * column-A title. Its row ID comes from the RowId subsection creator.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class SubsectionHeaderRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => SubsectionHeader;
        }

        public SubsectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "SubSection_";
        }

        public static bool IsSubsectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            return RowIdentifier.RowNameContainsIdentifier(
                    rowRange: rowRange,
                    identifier: standardWorksheet.RowNameStartConvention + "SubSection_",
                    namesManager: standardWorksheet.WorksheetNamesManager
                );
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Example: "z_ABC_R_SubSection_S1_Costs". With no section header the short name is
            // replaced by "SNA".
            return string.Format("{0}{2}{1}{3}{4}{1}{5}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName,
                TrimRowTitle());
        }

        public override RowId CreateRowIdNameStructure() => RowId.SubsectionRowIdCreator(Csin);
    }
}
