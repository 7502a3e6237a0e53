/*
 * Font colors for hardcoded values, formulas and formulas that reference other worksheets, read
 * from scheme JSON. Required.Always makes Json.NET reject a file that lacks any of the three.
 */
using Newtonsoft.Json;
using System.Drawing;

namespace Colorizer.Constructs
{
    public class FontColorPalette
    {
        public FontColorPalette(Color hardcode, Color formula, Color otherWorksheetReference)
        {
            Hardcode = hardcode;
            Formula = formula;
            OtherWorksheetReference = otherWorksheetReference;
        }

        [JsonProperty(Required = Required.Always)]
        public Color Hardcode { get; }

        [JsonProperty(Required = Required.Always)]
        public Color Formula { get; }

        [JsonProperty(Required = Required.Always)]
        public Color OtherWorksheetReference { get; }
    }
}
