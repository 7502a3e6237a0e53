/*
 * Defines blank rows: the identifier is built from the worksheet's row convention, and a static
 * test checks whether a row range is blank. For naming, the row supplies a z-row name and a row
 * id. IsBlankRow checks the row's name only when asked, then treats the row as blank when columns
 * 1 through the row's last used column are empty.
 */
using QuavaNix.Construct;
using QuavaNix.ExtensionMethods;

using static GardaNia.LanvoraNames;

using XlInterface;
using ModelModification.RowDefinitions.Constructs;

namespace ModelModification.RowDefinitions
{
    public class BlankRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.Blank;

        public BlankRow(IRange rowRange, StandardWorksheet standardWorksheet)
            : base(rowRange, standardWorksheet)
        {
            Identifier = $"{WorksheetSpecificRowConvention}BlankRow_";
        }

        /// <summary>
        /// checkName defaults to false here, unlike IsCheckRow, so a call with just a range and a
        /// worksheet decides by emptiness alone. If checkFormat is false and no name matches, the
        /// result is false.
        /// </summary>
        public static bool IsBlankRow(IRange rowRange, StandardWorksheet standardWorksheet, bool checkName = false,
            bool checkFormat = true)
        {
            if (checkName && RowIdentifier.RowNameContainsIdentifier(rowRange,
                    $"{standardWorksheet.RowNameStartConvention}BlankRow_",
                    standardWorksheet.WorksheetNamesManager))
                return true;

            var lastColumn = standardWorksheet.Worksheet.GetLastColumn(rowRange.Row).Column;
            var workingRange = rowRange.ChangeColumns(column1: 1, column2: lastColumn);
            if (checkFormat && workingRange.IsEmpty())
                return true;

            return false;
        }

        public override string CreateZRowNameStructure(SectionHeader sectionHeader)
        {
            // Placeholders 2 and 1 are swapped, so the parts come out as prefix, Csin, underscore,
            // Identifier, and then the section short name, or "SNA" when there is no section
            // header.
            return string.Format("{0}{2}{1}{3}{4}"
                , CompanySpecificNamePrefix
                , "_"
                , Csin
                , Identifier
                , sectionHeader == null ? "SNA" : sectionHeader.ShortName
            );
        }
        public override RowId CreateRowIdNameStructure()
        {
            return RowId.BlankRowIdCreator(csin: Csin);
        }
    }
}
