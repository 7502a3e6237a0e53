/*
 * Fill colors for quarter, half-year and fiscal period columns, read from scheme JSON.
 * Required.Always makes Json.NET reject a file that lacks any of the three.
 */
using Newtonsoft.Json;
using System.Drawing;

namespace Colorizer.Constructs
{
    public class FillColorPalette
    {
        public FillColorPalette(Color quarter, Color halfYear, Color fiscal)
        {
            this.Quarter = quarter;
            this.HalfYear = halfYear;
            this.Fiscal = fiscal;
        }

        [JsonProperty(Required = Required.Always)]
        public Color Quarter { get; }

        [JsonProperty(Required = Required.Always)]
        public Color HalfYear { get; }

        [JsonProperty(Required = Required.Always)]
        public Color Fiscal { get; }
    }
}
