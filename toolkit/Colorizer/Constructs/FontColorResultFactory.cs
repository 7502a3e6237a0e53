/*
 * Classifies cell contents to pick a font color. Empty cells and section header cells are
 * declined, and plain values count as hardcodes. Formulas are tested in a fixed order: references
 * to other worksheets, then cell addresses, then constant-only expressions. Anything left over is
 * treated as a formula.
 */
using QuavaNix.MiscUtilities;
using System.Linq;
using XlInterface;
using static GardaNia.ColorLibrary.LanvoraDefaultInterior;

namespace Colorizer.Constructs
{
    public class FontColorResultFactory
    {
        private readonly FontColorPalette fontColorPalette;

        public FontColorResultFactory(FontColorPalette fontColorPalette)
        {
            this.fontColorPalette = fontColorPalette;
        }

        public FontColorResult DetermineFontColor(IRange cell)
        {
            // Ignored conditions
            if (cell.Value == null || IsInSectionHeaderRow(cell))
            {
                return new FontColorResult(cell, false);
            }

            // Order decides ties: a formula holding both a cross-sheet and a same-sheet reference,
            // such as =Drivers!B5+C5, gets OtherWorksheetReference. A formula matching none of the
            // tests falls back to Formula.
            if (cell.HasFormula)
            {
                if (HasReferencesToOtherWorksheets(cell))
                {
                    return new FontColorResult(cell, true, fontColorPalette.OtherWorksheetReference);
                }

                if (HasReferencesToOtherCellAddresses(cell))
                {
                    return new FontColorResult(cell, true, fontColorPalette.Formula);
                }

                if (DriverDeterminer.IsFormulaWithOnlyConstants(cell))
                {
                    return new FontColorResult(cell, true, fontColorPalette.Hardcode);
                }

                return new FontColorResult(cell, true, fontColorPalette.Formula);
            }
            else
            {
                return new FontColorResult(cell, true, fontColorPalette.Hardcode);
            }
        }

        private bool IsInSectionHeaderRow(IRange cell)
        {
            return cell.InteriorColor.ToArgb() == Header.ToArgb(); 
        }

        private bool HasReferencesToOtherWorksheets(IRange cell)
        {
            var worksheetNameMatches = AddressParser.GetWorksheetNameMatches(cell.Formula.ToString());
            // Failed matches, and matches naming the cell's own sheet, do not count as references
            // to another worksheet.
            return worksheetNameMatches.Any(m => m.Success && m.Value != cell.Worksheet.Name);
        }

        private bool HasReferencesToOtherCellAddresses(IRange cell)
        {
            var cellAddressMatches = AddressParser.GetCellAddresses(cell.Formula.ToString());
            // Any successful address match counts, whatever the sheet it names, but cross-sheet
            // formulas were already handled above.
            return cellAddressMatches.Any(c => c.Success);
        }
    }
}
