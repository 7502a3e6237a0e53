/*
 * Defines check rows, which mirror blank rows in naming but use a different test. IsCheckRow
 * accepts a row whose name contains the worksheet's "Checks_" identifier. Failing that, it accepts
 * one whose working cells are all filled with the check green or check red colour. The z-row name
 * follows the blank-row pattern, with an underscore and the trimmed row title added at the end.
 */
using System.Linq;

using QuavaNix.Construct;
using QuavaNix.ExtensionMethods;

using static GardaNia.LanvoraNames;
using GardaNia;

using XlInterface;
using ModelModification.RowDefinitions.Constructs;

namespace ModelModification.RowDefinitions
{
    public class CheckRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType => StandardWorksheetRowType.Check;

        public CheckRow(IRange rowRange, StandardWorksheet standardWorksheet)
            : base(rowRange, standardWorksheet)
        {
            Identifier = $"{WorksheetSpecificRowConvention}Checks_";
        }

        /// <summary>
        /// Both checks are on by default, and the name check runs first, so a named row is accepted
        /// whatever its colours.
        /// </summary>
        public static bool IsCheckRow(IRange rowRange, StandardWorksheet standardWorksheet, bool checkName = true, bool checkFormat = true)
        {
            if (checkName && RowIdentifier.RowNameContainsIdentifier(rowRange,
                $"{standardWorksheet.RowNameStartConvention}Checks_",
                standardWorksheet.WorksheetNamesManager))
                return true;

            if (checkFormat && WorkingRangeHasCheckFormatting(rowRange, standardWorksheet))
                return true;

            return false;
        }

        public override string CreateZRowNameStructure(SectionHeader sectionHeader)
        {
            return string.Format("{0}{2}{1}{3}{4}{1}{5}"
                , CompanySpecificNamePrefix
                , "_"
                , Csin
                , Identifier
                , sectionHeader == null ? "SNA" : sectionHeader.ShortName
                , TrimRowTitle(false)
            );
        }
        public override RowId CreateRowIdNameStructure()
        {
            return RowId.CheckRowIdCreator(csin: Csin);
        }

        private static bool WorkingRangeHasCheckFormatting(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // The working range runs from the first working column to the last column, leaving out
            // the comment column, so colours in the comment column have no effect.
            var workingRange = rowRange.ChangeColumns(
                standardWorksheet.FirstWorkingColumnNumber,
                standardWorksheet.GetLastColumnNumber(includeCommentColumn: false));
            // Every cell must match, so one uncoloured cell rejects the row. A range with no cells
            // passes, because All returns true on an empty sequence.
            return workingRange.GetCells().All(c => IsCheckColor(c));
        }

        private static bool IsCheckColor(IRange cell)
        {
            // Colours are compared as ARGB integers because Color equality also compares names, so
            // a named colour and an equal ARGB colour would not match.
            var interiorColor = cell.InteriorColor.ToArgb();
            var checkGreen = ColorLibrary.LanvoraDefaultInterior.CheckGreen.ToArgb();
            var checkRed = ColorLibrary.LanvoraDefaultInterior.CheckRed.ToArgb();
            return interiorColor == checkGreen || interiorColor == checkRed;
        }
    }
}
