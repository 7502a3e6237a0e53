/*
 * Result of choosing a fill for one cell. The two-argument constructor leaves FillColor as
 * default(Color), so callers must check Successful before applying it.
 */
using System.Drawing;
using XlInterface;

namespace Colorizer.Constructs
{
    public class FillColorResult
    {
        public IRange Cell { get; }

        public bool Successful { get; }

        public Color FillColor { get; }

        public FillColorResult(IRange cell, bool successful)
        {
            Cell = cell;
            Successful = successful;
        }

        public FillColorResult(IRange cell, bool successful, Color fillColor)
        {
            Cell = cell;
            Successful = successful;
            FillColor = fillColor;
        }
    }
}
