/*
 * Result of choosing a font color for one cell. With the two-argument constructor FontColor stays
 * default(Color), so it means something only when Successful is true.
 */
using System.Drawing;
using XlInterface;

namespace Colorizer.Constructs
{
    public class FontColorResult
    {
        public IRange Cell { get; }

        public bool Successful { get; }

        public Color FontColor { get; }

        public FontColorResult(IRange cell, bool successful)
        {
            Cell = cell;
            Successful = successful;
        }

        public FontColorResult(IRange cell, bool successful, Color fontColor)
        {
            Cell = cell;
            Successful = successful;
            FontColor = fontColor;          
        }
    }
}
