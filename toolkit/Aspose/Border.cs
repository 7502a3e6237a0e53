using System;
using System.Collections.Generic;
using Aspose.Cells;
using XlInterface;
using Color = System.Drawing.Color;

namespace Aspose
{
    /// <summary>
    /// Represents a single line that forms the border.
    /// Edge object whose properties represent the three individual line segments of a cell border.
    /// </summary>
    public class Border : XlInterface.IBorder<Aspose.Cells.Border>
    {
        /// <summary>
        /// This wraps the given Aspose border. All reads and writes go straight through to it.
        /// </summary>
        public Border(Aspose.Cells.Border border)
        {
            Self = border;
        }

        /// <summary>
        /// Destructor that relieves an instance of memory and deletes a specified border (the object itself).
        /// </summary>
        ~Border()
        {
            // This only drops the reference. The Aspose border itself is left untouched.
            if (Self != null)
            {
                Self = null;
            }
        }

        /// <summary>
        /// A property that stores aspose.cells.border border.
        /// </summary>
        public virtual Aspose.Cells.Border Self
        {
            get;
            set;
        }

        /// <summary>
        /// A property that consists a pair of generic variables (LineWeightStyle, CellBorderType) in a dictionary.
        /// </summary>
        internal static Dictionary<LineWeightStyle, CellBorderType> StyleBorders
        {
            // A new dictionary is built on every access. Each style maps to exactly one Aspose
            // type, so reverse lookup by value is unambiguous. VeryThin corresponds to Hair.
            get
            {
                return new Dictionary<LineWeightStyle, CellBorderType>
                {
                    {LineWeightStyle.NoLine, CellBorderType.None},
                    {LineWeightStyle.Thin, CellBorderType.Thin},
                    {LineWeightStyle.Medium, CellBorderType.Medium},
                    {LineWeightStyle.Dashed, CellBorderType.Dashed},
                    {LineWeightStyle.Dotted, CellBorderType.Dotted},
                    {LineWeightStyle.Thick, CellBorderType.Thick},
                    {LineWeightStyle.Double, CellBorderType.Double},
                    {LineWeightStyle.VeryThin, CellBorderType.Hair},
                    {LineWeightStyle.MediumDashed, CellBorderType.MediumDashed},
                    {LineWeightStyle.DashDot, CellBorderType.DashDot},
                    {LineWeightStyle.MediumDashDot, CellBorderType.MediumDashDot},
                    {LineWeightStyle.DashDotDot, CellBorderType.DashDotDot},
                    {LineWeightStyle.MediumDashDotDot, CellBorderType.MediumDashDotDot},
                    {LineWeightStyle.SlantedDashDot, CellBorderType.SlantedDashDot}
                };
            }
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets LineWeightStyle button.
        /// </summary>
        /// <returns> Lineweight style. </returns>
        public LineWeightStyle LineWeightStyle 
        { 
            get
            {
                // This is a linear reverse lookup. An Aspose line style missing from the table
                // throws instead of returning a default.
                foreach(var pair in StyleBorders)
                {
                    if (pair.Value == Self.LineStyle)
                        return pair.Key;
                }
                throw new NotSupportedException($"This {Self.LineStyle} line style is not supported");
            }
            set
            {
                // A style missing from StyleBorders throws KeyNotFoundException.
                Self.LineStyle = StyleBorders[value];
            }
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets IBorder LineStyle button.
        /// </summary>
        /// <returns> LineStyle. </returns>
        [Obsolete("Use LineWeightStyle field instead")]
        public LineStyle LineStyle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// A property (getter/setter) that gets/sets IBorder Weight variable of weight button.
        /// </summary>
        /// <returns> Weight. </returns>
        [Obsolete("Use LineWeightStyle field instead")]
        public Weight Weight { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// A property (getter/setter) that gets/sets Color of IBorder button.
        /// </summary>
        /// <returns> Color. </returns>
        public Color Color { get => Self.Color; set => Self.Color = value; }

        /// <summary>
        /// A method which serves for applying certain border to the object.
        /// </summary>
        /// <param name="lineStyle"> The style of the line that forms the edge. </param>
        /// <param name="weight"> The thickness of a relevant line. </param>
        /// <param name="color"> The color of a relevant line. </param>
        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public virtual void ApplyBorder(LineStyle lineStyle, Weight weight, System.Drawing.Color color) => throw new NotImplementedException();

        /// <summary>
        /// A method which serves for applying certain border to the object. It applies border style combining border size and line style in one variable.
        /// </summary>
        /// <param name="lineWeightStyle"> The style of the line that forms the edge and its thickness. </param>
        /// <param name="color"> The color of a relevant line. </param>
        public virtual void ApplyBorder(LineWeightStyle lineWeightStyle, System.Drawing.Color? color = null)
        {
            // A null color becomes black. This means RemoveBorder and any call without a color
            // also reset the color to black.
            Color = color ?? Color.Black;
            LineWeightStyle = lineWeightStyle;
        }

        /// <summary>
        /// A method which serves for duplicating certain border properties to the object.
        /// </summary>
        /// <param name="sourceBorder"> The original border, to whose properties the object will adapt. </param>
        public virtual void DuplicateBorderProperties(IBorder sourceBorder)
        {
            // Only line style and color are copied.
            ApplyBorder(sourceBorder.LineWeightStyle, sourceBorder.Color);
        }

        /// <summary>
        /// A method for removing the borders and defining new border attributes.
        /// </summary>
        public virtual void RemoveBorder()
        {
            ApplyBorder(LineWeightStyle.NoLine);
        }
    }
}
