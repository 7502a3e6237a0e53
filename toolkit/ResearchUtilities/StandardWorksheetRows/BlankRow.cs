/*
 * Models a worksheet row that holds nothing and decides whether a given row is one. A row is blank
 * when its name carries the sheet's row convention plus "BlankRow_", or when it is empty from
 * column 1 to its last column. Unlike the other detectors, the name test is off by default. The
 * row gets a z-style name ending in the section short name, and a row ID from the RowId blank
 * creator.
 */
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class BlankRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => Blank;
        }


        public BlankRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "BlankRow_";
        }

        public static bool IsBlankRow(
            IRange rowRange,
            StandardWorksheet standardWorksheet,
            bool checkName = false,
            bool checkFormat = true)
        {
            if (checkName &&
                RowIdentifier.RowNameContainsIdentifier(
                    rowRange: rowRange,
                    identifier: standardWorksheet.RowNameStartConvention + "BlankRow_",
                    namesManager: standardWorksheet.WorksheetNamesManager
                ))
            {
                return true;
            }

            // Only columns 1 through the column GetLastColumn reports for this row are examined,
            // so emptiness is judged on that part of the row, not the full sheet width.
            int rowLastColumn = standardWorksheet.Worksheet.GetLastColumn(rowRange.Row).Column;
            IRange accessRange = rowRange.ChangeColumns(1, rowLastColumn);

            // With both flags false the method always returns false.
            if (checkFormat && accessRange.IsEmpty())
            {
                return true;
            }

            return false;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Example with Csin "ABC", a row convention of "R_" and section short name "S1":
            // "z_ABC_R_BlankRow_S1". With no section header the tail is "SNA".
            return string.Format("{0}{2}{1}{3}{4}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName);
        }

        public override RowId CreateRowIdNameStructure() => RowId.BlankRowIdCreator(Csin);
    }
}
