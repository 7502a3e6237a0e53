/*
 * Models a row of check results and decides whether a row is one. A row qualifies when its name
 * carries the row convention plus "Checks_", or when every cell across the working columns has the
 * check green or check red interior. Both tests are on by default, and either one alone is enough.
 * Its z-style name adds the cleaned column-A title after the section short name, and its row ID
 * comes from the RowId check creator.
 */
using System.Linq;
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using static ResearchUtilities.StandardWorksheetRows.Constructs.StandardWorksheetRowType;
using static GardaNia.ColorLibrary.LanvoraDefaultInterior;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class CheckRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType
        {
            get => Check;
        }

        public CheckRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
            Identifier = WorksheetSpecificRowConvention + "Checks_";
        }

        public static bool IsCheckRow(
            IRange rowRange,
            StandardWorksheet standardWorksheet,
            bool checkName = true,
            bool checkFormat = true)
        {
            if (checkName &&
                RowIdentifier.RowNameContainsIdentifier(
                    rowRange: rowRange,
                    identifier: standardWorksheet.RowNameStartConvention + "Checks_",
                    namesManager: standardWorksheet.WorksheetNamesManager
                ))
            {
                return true;
            }

            if (checkFormat &&
                WorkingRangeHasCheckFormatting(
                    rowRange: rowRange,
                    standardWorksheet: standardWorksheet))
            {
                return true;
            }

            return false;
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader)
        {
            // Yields prefix, Csin, separator, identifier, section short name or "SNA", separator
            // and title. Example: "z_ABC_R_Checks_S1_TotalCheck".
            return string.Format("{0}{2}{1}{3}{4}{1}{5}",
                CompanySpecificNamePrefix,
                CompanySpecificNamesSeparator,
                Csin,
                Identifier,
                sectionHeader == null ? "SNA" : sectionHeader.ShortName,
                TrimRowTitle());
        }

        public override RowId CreateRowIdNameStructure() => RowId.CheckRowIdCreator(Csin);

        private static bool WorkingRangeHasCheckFormatting(
            IRange rowRange,
            StandardWorksheet standardWorksheet)
        {
            // The range runs from the sheet's first working column to its last column number. All
            // returns true on an empty cell sequence, so a range with no cells counts as
            // formatted.
            return rowRange.ChangeColumns(
                    worksheetFirstColumn: standardWorksheet.FirstWorkingColumnNumber,
                    worksheetLastColumn: standardWorksheet.GetLastColumnNumber()
                ).GetCells()
                .All(c => IsCheckColor(c));
        }

        private static bool IsCheckColor(IRange cell)
        {
            // Colours are compared as whole ARGB integers, so alpha must match as well as red,
            // green and blue.
            int cellColorArgb = cell.InteriorColor.ToArgb();
            int checkGreenArgb = CheckGreen.ToArgb();
            int checkRedArgb = CheckRed.ToArgb();

            return cellColorArgb == checkGreenArgb || cellColorArgb == checkRedArgb;
        }
    }
}
