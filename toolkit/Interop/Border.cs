/*
 * Wraps an Excel Border and converts between the library's single LineWeightStyle and Excel's
 * separate line style and weight. LineWeightStyleMap holds the pairs, and the TypeLookup tables
 * translate the enum values in both directions. Reading looks the current pair up in the map.
 * Writing sets the style first and the weight only when a line is drawn. Colour moves through
 * Excel as an OLE colour integer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using XlInterface;
using ms = Microsoft.Office.Interop.Excel;

namespace Interop
{
    public class Border : IBorder<ms.Border>
    {
        public Border(ms.Border border)
        {
            Self = border;
        }

        /// <summary>Excel's line style and weight for each border style.</summary>
        public static Dictionary<LineWeightStyle, (LineStyle, Weight)> LineWeightStyleMap { get; } =
            new Dictionary<LineWeightStyle, (LineStyle, Weight)>
            {
                { LineWeightStyle.NoLine, (LineStyle.None, Weight.Thin) },
                { LineWeightStyle.Thin, (LineStyle.Continuous, Weight.Thin) },
                { LineWeightStyle.Medium, (LineStyle.Continuous, Weight.Medium) },
                { LineWeightStyle.Dashed, (LineStyle.Dash, Weight.Thin) },
                { LineWeightStyle.Dotted, (LineStyle.Dot, Weight.Thin) },
                { LineWeightStyle.Thick, (LineStyle.Continuous, Weight.Thick) },
                { LineWeightStyle.Double, (LineStyle.Double, Weight.Thick) },
                { LineWeightStyle.VeryThin, (LineStyle.Continuous, Weight.Hairline) },
                { LineWeightStyle.MediumDashed, (LineStyle.Dash, Weight.Medium) },
                { LineWeightStyle.DashDot, (LineStyle.DashDot, Weight.Thin) },
                { LineWeightStyle.MediumDashDot, (LineStyle.DashDot, Weight.Medium) },
                { LineWeightStyle.DashDotDot, (LineStyle.DashDotDot, Weight.Thin) },
                { LineWeightStyle.MediumDashDotDot, (LineStyle.DashDotDot, Weight.Medium) },
                { LineWeightStyle.SlantedDashDot, (LineStyle.DashSlant, Weight.Medium) },
            };

        public ms.Border Self { get; }

        public LineWeightStyle LineWeightStyle
        {
            get
            {
                // No line returns before Weight is read, so whatever weight Excel reports for an
                // absent line never affects the result.
                var lineStyle = LineStyle;
                if (lineStyle == LineStyle.None)
                {
                    return LineWeightStyle.NoLine;
                }
                var weight = Weight;
                // Every pair in the map is distinct, so at most one entry matches. For example,
                // (Continuous, Medium) gives Medium. A pair not in the map, such as (Dot, Medium),
                // falls through to the NotSupportedException.
                foreach (var pair in LineWeightStyleMap.Where(p => p.Value == (lineStyle, weight)))
                {
                    return pair.Key;
                }
                throw new NotSupportedException($"LineStyle {lineStyle} {weight} is not supported");
            }
            set
            {
                var (lineStyle, weight) = LineWeightStyleMap[value];
                LineStyle = lineStyle;
                // For NoLine the weight is not written, so Excel's stored weight is left as it
                // was.
                if (lineStyle != LineStyle.None)
                {
                    Weight = weight;
                }
            }
        }

        [Obsolete("Use LineWeightStyle property instead")]
        public LineStyle LineStyle
        {
            get => TypeLookup.Borders.LineStylesFlipped[(ms.XlLineStyle)Convert.ToInt32(Self.LineStyle)];
            set => Self.LineStyle = TypeLookup.Borders.LineStyles[value];
        }

        [Obsolete("Use LineWeightStyle property instead")]
        public Weight Weight
        {
            get => TypeLookup.Borders.WeightsFlipped[(ms.XlBorderWeight)Convert.ToInt32(Self.Weight)];
            set => Self.Weight = TypeLookup.Borders.Weights[value];
        }

        public Color Color
        {
            // Excel hands back Color as an object, so it is converted to int before
            // ColorTranslator reads it as an OLE colour; the setter converts the other way.
            get => ColorTranslator.FromOle(Convert.ToInt32(Self.Color));
            set => Self.Color = ColorTranslator.ToOle(value);
        }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorder(LineStyle lineStyle, Weight weight, Color color)
        {
            LineStyle = lineStyle;
            Weight = weight;
            Color = color;
        }

        public void ApplyBorder(LineWeightStyle lineWeightStyle, Color? color = null)
        {
            // Colour is written before the line style, and a null colour becomes black.
            Color = color ?? Color.Black;
            LineWeightStyle = lineWeightStyle;
        }

        public void DuplicateBorderProperties(IBorder sourceBorder)
        {
            // Goes through the source's LineWeightStyle getter, so a source border whose pair is
            // not in the map throws here as well.
            ApplyBorder(sourceBorder.LineWeightStyle, sourceBorder.Color);
        }

        public void RemoveBorder()
        {
            LineWeightStyle = LineWeightStyle.NoLine;
        }
    }
}
