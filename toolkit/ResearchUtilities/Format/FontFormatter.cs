/*
 * Replaces the font colour named Black with the Lanvora default value colour across a worksheet's
 * working block and returns how many cells it changed.
 */
using GardaNia;
using QuavaNix;
using XlInterface;
using QuavaNix.Construct;

namespace ResearchUtilities.Format
{
    public class FontFormatter
    {
        public int FormatBlackFontColorToLanvoraDefault(StandardWorksheet standardWorksheet)
        {
            int cellsFormattedCounter = 0;

            int lastRow = standardWorksheet.GetLastWorkingRow().Row;
            int lastColumn = standardWorksheet.GetLastColumnNumber(false);
            // The block runs from A1 to the last working row and one column past the last column
            // number.
            foreach (IRange cell in standardWorksheet.Worksheet.GetRange(1, 1, lastRow, lastColumn + 1).GetCells())
            {
                // The match is on the colour's name, so the same shade carrying another name is
                // left as is.
                if (cell.FontColor.Name == "Black")
                {
                    cell.FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue;
                    cellsFormattedCounter += 1;
                }
            }

            return cellsFormattedCounter;
        }
    }
}
