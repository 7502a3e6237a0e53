using QuavaNix.Construct;
using ModelModification.RowDefinitions.Constructs;
using XlInterface;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Standard worksheet row of type Unstructured
    /// </summary>
    public class UnstructuredRow : StandardWorksheetRow
    {
        /// <summary>
        /// Identifies row type. Not used in z-row name
        /// </summary>
        public override string Identifier { get; }

        /// <summary>
        /// Standard worksheet row type
        /// </summary>
        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.Unstructured;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowRange">Unstructured row</param>
        /// <param name="standardWorksheet">Unstructured row's standard worksheet</param>
        public UnstructuredRow(IRange rowRange, StandardWorksheet standardWorksheet) : base(rowRange, standardWorksheet)
        {
            // Combines the sheet's row-name convention with "Unstructured_", e.g. "yUnstructured_"
            // for convention "y".
            Identifier = WorksheetSpecificRowConvention + "Unstructured_";
        }

        /// <summary>
        /// Evaluates whether this row is an Unstructured Row
        /// </summary>
        /// <param name="rowRange">Any cell in row to check</param>
        /// <param name="standardWorksheet">Row's standard worksheet</param>
        public static bool IsUnstructuredRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // Only rows above the first working row or below the last working row can be
            // unstructured.
            if (rowRange.Row < standardWorksheet.FirstWorkingRangeRowNumber || rowRange.Row > standardWorksheet.GetLastWorkingRow().Row)
            {
                // Even outside the working range, a row counts as unstructured only if it is not a
                // common header, blank, check or section header row.
                if (!CommonHeaderRow.IsCommonHeaderRow(rowRange, standardWorksheet) && !BlankRow.IsBlankRow(rowRange, standardWorksheet, false, true) && !CheckRow.IsCheckRow(rowRange, standardWorksheet))
                {
                    return !SectionHeaderRow.IsSectionHeaderRow(rowRange, standardWorksheet);
                }
            }

            return false;
        }

        /// <summary>
        /// Defines name structure for z-row
        /// </summary>
        /// <param name="sectionHeader">Section for naming</param>
        /// <returns>Structure as guided by row name conventions (CompanySpecificNamePrefix_Csin_Identifier_SectionShortName_TrimmedRowTitle)</returns>
        public override string CreateZRowNameStructure(GardaNia.LanvoraNames.SectionHeader sectionHeader)
        {
            // Unlike subsection headers, units after the last comma are trimmed from the title.
            // For example, "Shares, m" under section GBS with CSIN 123 and convention y gives
            // "z_123_yUnstructured_GBS_Shares".
            return $"{CompanySpecificNamePrefix}{Csin}{CompanySpecificNamesSeparator}{Identifier}{sectionHeader?.ShortName ?? "SNA"}{CompanySpecificNamesSeparator}{TrimRowTitle(true)}";
        }

        /// <summary>
        /// Creates an ID for this row following Row ID Convention
        /// </summary>
        /// <returns>RowId instance</returns>
        public override RowId CreateRowIdNameStructure()
        {
            return RowId.UnstructuredRowIdCreator(Csin);
        }
    }
}
