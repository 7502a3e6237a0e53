/*
 * The top-level shape of a scheme JSON file, pairing the font and fill palettes that ColorizerMain
 * hands to the two colorizers.
 */
namespace Colorizer.Constructs
{
    public class StandardWorksheetColorPalette
    {
        public FontColorPalette FontColorPalette { get; }

        public FillColorPalette FillColorPalette { get; }

        public StandardWorksheetColorPalette(FontColorPalette fontColorPalette, FillColorPalette fillColorPalette)
        {
            FontColorPalette = fontColorPalette;
            FillColorPalette = fillColorPalette;
        }
    }
}
