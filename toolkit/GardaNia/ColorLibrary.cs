/*
 * Holds the fixed colours used to format model workbooks, grouped into nested static classes:
 * general, font, cell interior and miscellaneous. Each property is built once from RGB components
 * with Color.FromArgb, so alpha is always 255 and every read returns the same value.
 */
using System.Drawing;

namespace GardaNia
{
    /// <summary>
    /// The colours of the Lanvora model format (fonts, cell fills and other elements).
    /// </summary>
    public static class ColorLibrary
    {
        public static class GeneralColors
        {
            /// <summary>
            /// These repeat the components of LanvoraDefaultFont.DefaultValue and Header and of
            /// LanvoraDefaultInterior.Background, but they are separate properties: changing one
            /// set does not change the others.
            /// </summary>
            public static Color Black { get; } = Color.FromArgb(0, 0, 0);
            public static Color White { get; } = Color.FromArgb(255, 255, 255);
        }

        public static class LanvoraDefaultFont
        {
            public static Color DefaultValue { get; } = Color.FromArgb(0, 0, 0);
            public static Color AssumptionValue { get; } = Color.FromArgb(0, 0, 255);
            public static Color Header { get; } = Color.FromArgb(255, 255, 255);
            public static Color Hyperlink { get; } = Color.FromArgb(5, 99, 193);
            public static Color LightGrey { get; } = Color.FromArgb(166, 166, 166);
            public static Color LowContrastFont { get; } = Color.FromArgb(128, 128, 128);
        }

        public static class LanvoraDefaultInterior
        {
            public static Color Background { get; } = Color.FromArgb(255, 255, 255);
            public static Color Header { get; } = Color.FromArgb(31, 56, 100);
            public static Color FiscalYear { get; } = Color.FromArgb(221, 235, 247);
            /// <summary>
            /// This fill LightGrey (242, 242, 242) is not the same colour as the font class's
            /// LightGrey (166, 166, 166), so the two names can't be swapped for each other.
            /// </summary>
            public static Color LightGrey { get; } = Color.FromArgb(242, 242, 242);
            public static Color DisplayDarkGrey { get; } = Color.FromArgb(89, 89, 89);
            public static Color HighlightOrange { get; } = Color.FromArgb(255, 192, 0);
            public static Color CheckGreen { get; } = Color.FromArgb(198, 239, 206);
            public static Color CheckRed { get; } = Color.FromArgb(255, 199, 206);
        }

        public static class LanvoraDefaultMisc
        {
            public static Color CommentBackgroundColor { get; } = Color.FromArgb(255, 255, 225);
            public static Color DefaultBorderColor { get; } = Color.FromArgb(191, 191, 191);
        }
    }
}
