/*
 * Fills one standard worksheet cell by cell within the boundary's fill range. A factory built from
 * the worksheet's ColumnManager picks each cell's color from its column's period, and cells that
 * the factory declines keep their current fill.
 */
using QuavaNix.Construct;
using Colorizer.Constructs;
using XlInterface;

namespace Colorizer
{
    public class FillColorizer
    {
        private readonly FillColorPalette fillColorPalette;

        public FillColorizer(FillColorPalette fillColorPalette)
        {
            this.fillColorPalette = fillColorPalette;
        }

        public void SetFillColor(StandardWorksheet standardWorksheet, WorksheetFormatBoundary formatBoundary)
        {
            // The factory is built on each call because the column-to-period mapping belongs to
            // the worksheet being filled.
            var fillColorResultFactory = new FillColorResultFactory(standardWorksheet.ColumnManager, fillColorPalette);
            SetStandardWorksheetFillColor(fillColorResultFactory, formatBoundary);
        }

        private void SetStandardWorksheetFillColor(FillColorResultFactory fillColorResultFactory, WorksheetFormatBoundary formatBoundary)
        {
            // Each cell is judged and filled in turn, so a cell's result rests on its own fill
            // only, never on changes made to earlier cells.
            foreach (var cell in formatBoundary.WorkingRangeToFormatFill.GetCells())
            {
                var fillColorResult = fillColorResultFactory.DetermineFillColor(cell);
                if (fillColorResult.Successful)
                {
                    cell.InteriorColor = fillColorResult.FillColor;
                }
            }
        }
    }
}
