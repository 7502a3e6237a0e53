/*
 * Immutable snapshot of a row: its position, worksheet, section header, indent level, number
 * format and boundary flag, all set once in the constructor.
 */
namespace ResearchUtilities.RowOrganization
{
    public class RowOrganizationProperties
    {
        public RowOrganizationProperties(int row, string worksheetName, string sectionHeaderName, int indentLevel, string mrpNumberFormat, bool isBoundaryRow)
        {
            Row = row;
            WorksheetName = worksheetName;
            SectionHeaderName = sectionHeaderName;
            IndentLevel = indentLevel;
            MrpNumberFormat = mrpNumberFormat;
            IsBoundaryRow = isBoundaryRow;
        }

        public int Row { get; }
        public string WorksheetName { get; }
        public string SectionHeaderName { get; }
        public int IndentLevel { get; }
        public string MrpNumberFormat { get; }
        public bool IsBoundaryRow { get; }

        /// <summary>
        /// Only indent level and number format are compared, with ordinal string equality; row,
        /// worksheet, section and boundary flag are ignored, so rows on different sheets can still
        /// match.
        /// </summary>
        public bool IsSameFormat(SameFormatAdjacentRowBlock rowBlock)
        {
            return IndentLevel == rowBlock.IndentLevel && MrpNumberFormat == rowBlock.NumberFormat;
        }
    }
}
