/*
 * Sets font colors cell by cell within the boundary's font range. One factory is reused across all
 * worksheets because the font choice depends only on the cell itself. A worksheet named Summary
 * Page is skipped entirely, and cells that the factory declines keep their font.
 */
using QuavaNix.Construct;
using Colorizer.Constructs;
using System.Linq;

namespace Colorizer
{
    public class FontColorizer
    {
        private readonly FontColorResultFactory fontColorResultFactory;
        private readonly string[] worksheetNamesToSkip = { "Summary Page" };

        public FontColorizer(FontColorPalette fontColorPalette)
        {
            this.fontColorResultFactory = new FontColorResultFactory(fontColorPalette);
        }

        public void SetFontColor(StandardWorksheet standardWorksheet, WorksheetFormatBoundary formatBoundary)
        {
            // The match is an exact, case-sensitive name comparison, so a summary sheet under any
            // other name gets colored.
            if (worksheetNamesToSkip.Any(n => n == standardWorksheet.Name))
            {
                return;
            }

            SetStandardWorksheetFontColor(standardWorksheet, fontColorResultFactory, formatBoundary);
        }

        private void SetStandardWorksheetFontColor(StandardWorksheet standardWorksheet, FontColorResultFactory fontColorResultFactory, WorksheetFormatBoundary formatBoundary)
        {
            foreach (var cell in formatBoundary.WorkingRangeToFormatFont.GetCells())
            {
                var fontColorResult = fontColorResultFactory.DetermineFontColor(cell);
                if (fontColorResult.Successful)
                {
                    cell.FontColor = fontColorResult.FontColor;
                }
            }
        }
    }
}
