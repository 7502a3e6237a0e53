using QuavaNix.Construct;
using ModelModification.RowDefinitions.Constructs;
using XlInterface;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Standard worksheet row of type SubsectionHeader
    /// </summary>
    public class SubsectionHeaderRow : StandardWorksheetRow
    {
        /// <summary>
        /// Identifies row type. Not used in z-row name
        /// </summary>
        public override string Identifier { get; }

        /// <summary>
        /// Standard worksheet row type
        /// </summary>
        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.SubsectionHeader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowRange">Subsection header row</param>
        /// <param name="standardWorksheet">Subsection header row's standard worksheet</param>
        public SubsectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet) : base(rowRange, standardWorksheet)
        {
            // Combines the sheet's row-name convention with "SubSection_", e.g. "ySubSection_" for
            // convention "y". It must stay equal to the prefix that IsSubsectionHeaderRow searches
            // for.
            Identifier = WorksheetSpecificRowConvention + "SubSection_";
        }

        /// <summary>
        /// Evaluates whether this row is a Subsection Header Row via name convention
        /// </summary>
        /// <param name="rowRange">Any cell in row to check</param>
        /// <param name="standardWorksheet">Row's standard worksheet</param>
        public static bool IsSubsectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // Detection relies only on an existing row name containing this prefix. Renaming the
            // prefix would stop rows already named from being recognised.
            return RowIdentifier.RowNameContainsIdentifier(rowRange, standardWorksheet.RowNameStartConvention + "SubSection_", standardWorksheet.WorksheetNamesManager);
        }

        /// <summary>
        /// Defines name structure for z-row
        /// </summary>
        /// <param name="sectionHeader">Subsection section for naming</param>
        /// <returns>Structure as guided by row name conventions (CompanySpecificNamePrefix_Csin_Identifier_SubsectionShortName_TrimmedRowTitle)</returns>
        public override string CreateZRowNameStructure(GardaNia.LanvoraNames.SectionHeader sectionHeader)
        {
            // A missing section header gives "SNA". Units are kept in the title. For example, CSIN
            // 123, convention y, section GBS and title "Total revenues" give
            // "z_123_ySubSection_GBS_Totalrevenues".
            return $"{CompanySpecificNamePrefix}{Csin}{CompanySpecificNamesSeparator}{Identifier}{sectionHeader?.ShortName ?? "SNA"}{CompanySpecificNamesSeparator}{TrimRowTitle()}";
        }

        /// <summary>
        /// Creates an ID for this row following Row ID Convention
        /// </summary>
        /// <returns>RowId instance</returns>
        public override RowId CreateRowIdNameStructure()
        {
            return RowId.SubsectionRowIdCreator(Csin);
        }
    }
}
