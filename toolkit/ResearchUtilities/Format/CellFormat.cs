/*
 * Describes a cell style as four optional properties (bold, underline, font colour and interior
 * colour), where null means the property is not part of the format. Matches tests a cell against
 * only the properties that are set, ApplyCellFormat writes only those properties, and ToString
 * lists them. CellFormats holds the shared presets built from this struct.
 */
using GardaNia;
using System.Drawing;
using XlInterface;

namespace ResearchUtilities.Format
{
    public struct CellFormat
    {
        public CellFormat(bool? fontBold = default, bool? fontUnderline = default, Color? fontColor = default, Color? interiorColor = default)
        {
            FontBold = fontBold;
            FontUnderline = fontUnderline;
            FontColor = fontColor;
            InteriorColor = interiorColor;
        }

        public bool? FontBold { get; init; }

        public bool? FontUnderline { get; init; }

        public Color? FontColor { get; init; }

        public Color? InteriorColor { get; init; }

        /// <summary>
        /// Starts true, and each set property must agree with the cell. For example, Assumption
        /// ignores bold and interior colour, so a cell matches it whenever it has no underline and
        /// the assumption font colour. Colours compare by ARGB, so a named colour and an unnamed
        /// colour with the same ARGB value count as equal.
        /// </summary>
        public readonly bool Matches(IRange cell)
        {
            var matches = true;

            if (FontBold is not null)
            {
                // Plain assignment acts like a conjunction here because matches is still true at
                // this point.
                matches = FontBold == cell.FontBold;
            }
            if (FontUnderline is not null)
            {
                matches = matches && FontUnderline == cell.FontUnderline;
            }
            if (FontColor is not null)
            {
                matches = matches && FontColor.Value.ToArgb() == cell.FontColor.ToArgb();
            }
            if (InteriorColor is not null)
            {
                matches = matches && InteriorColor.Value.ToArgb() == cell.InteriorColor.ToArgb();
            }

            return matches;
        }

        /// <summary>
        /// Unset properties leave the range's existing value in place, so a format with every
        /// property null changes nothing.
        /// </summary>
        public readonly void ApplyCellFormat(IRange rangeToApply)
        {
            if (FontBold is not null)
            {
                rangeToApply.FontBold = FontBold.Value;
            }
            if (FontUnderline is not null)
            {
                rangeToApply.FontUnderline = FontUnderline.Value;
            }
            if (FontColor is not null)
            {
                rangeToApply.FontColor = FontColor.Value;
            }
            if (InteriorColor is not null)
            {
                rangeToApply.InteriorColor = InteriorColor.Value;
            }
        }

        /// <summary>
        /// Returns an empty string when no property is set; each set property adds a "label: value.
        /// " segment.
        /// </summary>
        public override string ToString()
        {
            var propertiesToPrint = "";
            if (FontBold is not null)
            {
                propertiesToPrint += "Bold font: " + (FontBold.Value ? "Yes" : "No") + ". ";
            }
            if (FontUnderline is not null)
            {
                propertiesToPrint += "Bold underline: " + (FontUnderline.Value ? "Yes" : "No") + ". ";
            }
            if (FontColor is not null)
            {
                propertiesToPrint += "Font color: " + FontColor.ToString()! + ". ";
            }
            if (InteriorColor is not null)
            {
                propertiesToPrint += "Interior color: " + InteriorColor.ToString()! + ". ";
            }
            return propertiesToPrint;
        }
    }

    /// <summary>
    /// Shared presets whose null properties are ignored by Matches and left alone by
    /// ApplyCellFormat. Assumption fixes only underline and font colour, while FiscalYear and
    /// FiscalPeriod fix only underline and interior colour.
    /// </summary>
    public static class CellFormats
    {
        public static CellFormat DefaultFontAndInteriorNonBold { get; } = new CellFormat
        {
            FontBold = false,
            FontUnderline = false,
            FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue,
            InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background
        };

        public static CellFormat Assumption { get; } = new CellFormat
        {
            FontBold = null,
            FontUnderline = false,
            FontColor = ColorLibrary.LanvoraDefaultFont.AssumptionValue,
            InteriorColor = null
        };

        public static CellFormat FiscalYear { get; } = new CellFormat
        {
            FontBold = null,
            FontUnderline = false,
            FontColor = null,
            InteriorColor = ColorLibrary.LanvoraDefaultInterior.FiscalYear
        };

        public static CellFormat FiscalPeriod { get; } = new CellFormat
        {
            FontBold = null,
            FontUnderline = false,
            FontColor = null,
            InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background
        };

        public static CellFormat Header { get; } = new CellFormat
        {
            FontBold = true,
            FontUnderline = false,
            FontColor = ColorLibrary.LanvoraDefaultFont.Header,
            InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header
        };

        /// <summary>
        /// Same as Header except that the font is explicitly not bold.
        /// </summary>
        public static CellFormat UpdateLogHeader { get; } = new CellFormat
        {
            FontBold = false,
            FontUnderline = false,
            FontColor = ColorLibrary.LanvoraDefaultFont.Header,
            InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header
        };
    }
}
