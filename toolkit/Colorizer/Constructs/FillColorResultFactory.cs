/*
 * Picks a cell's fill from the period of its column, using the worksheet's ColumnManager and the
 * scheme palette; the decision never writes to the cell.
 */
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using static GardaNia.ColorLibrary.LanvoraDefaultInterior;

namespace Colorizer.Constructs
{
    public class FillColorResultFactory
    {
        private readonly ColumnManager columnManager;
        private readonly FillColorPalette fillColorPalette;

        public FillColorResultFactory(ColumnManager columnManager, FillColorPalette fillColorPalette)
        {
            this.columnManager = columnManager;
            this.fillColorPalette = fillColorPalette;
        }

        public FillColorResult DetermineFillColor(IRange cell)
        {
            var period = columnManager.GetPeriodByColumnNumber(cell.Column);
            // Section header and check rows are recognised by their current fill. Those cells, and
            // columns with no period, are declined, so their existing fill stays.
            if (IsInSectionHeaderRow(cell) || IsInCheckRow(cell) || period == null)
            {
                return new FillColorResult(cell, false);
            }

            // Quarter is tested before half-year. Any other period falls through to the Fiscal
            // color.
            if (period.IsQuarter)
            {
                return new FillColorResult(cell, true, fillColorPalette.Quarter);
            }

            if (period.IsHalfYear)
            {
                return new FillColorResult(cell, true, fillColorPalette.HalfYear);
            }


            return new FillColorResult(cell, true, fillColorPalette.Fiscal);
        }

        private bool IsInSectionHeaderRow(IRange cell)
        {
            // Comparing ToArgb values matches colors with equal channels, whereas Color's == also
            // compares how the value was created.
            return cell.InteriorColor.ToArgb() == Header.ToArgb();
        }

        private bool IsInCheckRow(IRange cell)
        {
            return cell.InteriorColor.ToArgb() == CheckGreen.ToArgb() || cell.InteriorColor.ToArgb() == CheckRed.ToArgb();
        }
    }
}
