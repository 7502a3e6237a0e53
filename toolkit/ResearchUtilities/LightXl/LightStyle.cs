/*
 * Captures a range's borders, font settings, alignment, indent and fill color so they can be
 * written onto another range or compared with another capture. ApplyFormatToRange writes every
 * captured value back, and Equals, the operators and GetHashCode give value equality over the same
 * fields.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public class LightStyle
    {
        public LightStyle(IRange range)
        {
            Borders = range.Borders;
            FontBold = range.FontBold;
            FontItalic = range.FontItalic;
            FontUnderline = range.FontUnderline;
            FontColor = range.FontColor;
            FontSize = range.FontSize;
            HorizontalAlignment = range.HorizontalAlignment;
            IndentLevel = range.IndentLevel;
            InteriorColor = range.InteriorColor;
        }

        public IBorders Borders { get; set; }

        public bool FontBold { get; set; }

        public bool FontItalic { get; set; }

        public bool FontUnderline { get; set; }

        public Color FontColor { get; set; }

        public double FontSize { get; set; }

        public XlHorizontalAlignment HorizontalAlignment { get; set; }

        public int IndentLevel { get; set; }

        public Color InteriorColor { get; set; }

        public void ApplyFormatToRange(IRange range)
        {
            // Each border entry is reapplied by its index with its weight/style and color; this
            // method does not touch borders missing from IndexedBorders.
            foreach (KeyValuePair<BorderIndex, IBorder> b in Borders.IndexedBorders)
            {
                range.ApplyBorder(b.Key, b.Value.LineWeightStyle, b.Value.Color);
            }

            range.FontBold = FontBold;
            range.FontItalic = FontItalic;
            range.FontUnderline = FontUnderline;
            range.FontColor = FontColor;
            range.FontSize = FontSize;
            range.HorizontalAlignment = HorizontalAlignment;
            range.IndentLevel = IndentLevel;
            range.InteriorColor = InteriorColor;
        }

        public override bool Equals(object lightStyle)
        {
            // The type pattern already fails for null, so a null or non-LightStyle argument
            // returns false.
            if (lightStyle is LightStyle style && lightStyle != null)
            {
                LightStyle s = style;
                IEnumerable<(BorderIndex, LineWeightStyle, Color)> thisBorders = Borders.IndexedBorders.Select(b => (b.Key, b.Value.LineWeightStyle, b.Value.Color));
                IEnumerable<(BorderIndex, LineWeightStyle, Color)> objBorders = s.Borders.IndexedBorders.Select(b => (b.Key, b.Value.LineWeightStyle, b.Value.Color));
                // Borders are compared as sets of (index, weight/style, color) tuples in both
                // directions, so entry order does not matter and a tuple listed twice counts once;
                // all scalar fields must then match exactly, including FontSize as a double.
                return objBorders.Except(thisBorders).Count() == 0 && thisBorders.Except(objBorders).Count() == 0 && s.FontBold == FontBold && s.FontColor == FontColor && s.FontItalic == FontItalic && s.FontSize == FontSize && s.FontUnderline == FontUnderline && s.HorizontalAlignment == HorizontalAlignment && s.IndentLevel == IndentLevel && s.InteriorColor == InteriorColor;
            }
            return false;
        }

        public static bool operator ==(LightStyle a, LightStyle b)
        {
            // A null left side equals only a null right side; a non-null left side hands off to
            // Equals, which returns false for a null right side.
            if (a is null)
            {
                return b is null;
            }
            return a.Equals(b);
        }

        public static bool operator !=(LightStyle a, LightStyle b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return (Borders, FontBold, FontItalic, FontUnderline, FontColor, FontSize, HorizontalAlignment, (IndentLevel, InteriorColor)).GetHashCode();
        }
    }
}
