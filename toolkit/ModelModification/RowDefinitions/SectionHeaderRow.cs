using GardaNia;
using static GardaNia.ColorLibrary;
using QuavaNix.Construct;
using ModelModification.RowDefinitions.Constructs;
using XlInterface;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Standard worksheet row of type SectionHeader
    /// </summary>
    public class SectionHeaderRow : StandardWorksheetRow
    {
        /// <summary>
        /// Identifies row type. Not used in z-row name
        /// </summary>
        public override string Identifier { get; }

        /// <summary>
        /// Standard worksheet row type
        /// </summary>
        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.SectionHeader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowRange">Section header row</param>
        /// <param name="standardWorksheet">Section header row's standard worksheet</param>
        public SectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet) : base(rowRange, standardWorksheet)
        {
            // Only the "Section_" part is fixed; the prefix comes from the worksheet-specific
            // convention in the base class.
            Identifier = WorksheetSpecificRowConvention + "Section_";
        }

        /// <summary>
        /// Evaluates whether this row is a Section Header Row via name and / or formatting convention
        /// </summary>
        /// <param name="rowRange">Any cell in row to check</param>
        /// <param name="standardWorksheet">Row's standard worksheet</param>
        /// <param name="checkName">Consider name structure</param>
        /// <param name="checkFormat">Consider formatting structure</param>
        public static bool IsSectionHeaderRow(IRange rowRange, StandardWorksheet standardWorksheet, bool checkName = true, bool checkFormat = true)
        {
            // The name test runs first and short-circuits, so a named section header is accepted
            // whatever its formatting.
            if (checkName && RowIdentifier.RowNameContainsIdentifier(rowRange, standardWorksheet.RowNameStartConvention + "Section_", standardWorksheet.WorksheetNamesManager))
            {
                return true;
            }

            // Format test: column A's interior must equal the header colour exactly.
            if (checkFormat && ColumnAHasHeaderFormatting(rowRange))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Defines name structure for z-row
        /// </summary>
        /// <param name="sectionHeader">Section headers for naming</param>
        /// <returns>Structure as guided by row name conventions (CompanySpecificNamePrefix_Csin_Identifier_SectionShortName_TrimmedRowTitle)</returns>
        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Shape is prefix + Csin + separator + Identifier + short name + separator + trimmed
            // title. "SNA" is used when there is no section header or it has no short name.
            return $"{CompanySpecificNamePrefix}{Csin}{CompanySpecificNamesSeparator}{Identifier}{sectionHeader?.ShortName ?? "SNA"}{CompanySpecificNamesSeparator}{TrimRowTitle()}";
        }

        private static bool ColumnAHasHeaderFormatting(IRange rowRange)
        {
            // Compared via ToArgb because System.Drawing.Color equality also compares known-colour
            // names, so equal shades could otherwise differ.
            return rowRange.Worksheet.GetCell(rowRange.Row, 1).InteriorColor.ToArgb() == LanvoraDefaultInterior.Header.ToArgb();
        }

        /// <summary>
        /// Creates an ID for this row following Row ID Convention
        /// </summary>
        /// <returns>RowId instance</returns>
        public override RowId CreateRowIdNameStructure()
        {
            // Section row IDs depend only on Csin, not on the row title.
            return RowId.SectionRowIdCreator(Csin);
        }
    }
}
