using System;
using System.Collections.Generic;
using Aspose.Cells;
using XlInterface;
using BorderType = Aspose.Cells.BorderType;
using Color = System.Drawing.Color;

namespace Aspose
{
    /// <summary>
    /// Represents all borders of cell (single collection with all borders).
    /// </summary>
    public class Borders : IBorders<Aspose.Cells.BorderCollection>
    {
        /// <summary>
        /// Each of the eight positions is wrapped once here. Later changes through IndexedBorders
        /// act on these same Aspose borders.
        /// </summary>
        public Borders(Aspose.Cells.BorderCollection borders)
        {
            Self = borders;
            IndexedBorders = new Dictionary<BorderIndex, IBorder>
            {
                { BorderIndex.EdgeTop, new Border(Self[BorderType.TopBorder]) } ,
                { BorderIndex.EdgeBottom, new Border(Self[BorderType.BottomBorder]) } ,
                { BorderIndex.EdgeLeft, new Border(Self[BorderType.LeftBorder]) } ,
                { BorderIndex.EdgeRight, new Border(Self[BorderType.RightBorder]) } ,
                { BorderIndex.DiagonalUp, new Border(Self[BorderType.DiagonalUp]) },
                { BorderIndex.DiagonalDown, new Border(Self[BorderType.DiagonalDown]) },
                { BorderIndex.InsideHorizontal, new Border(Self[BorderType.Horizontal]) } ,
                { BorderIndex.InsideVertical, new Border(Self[BorderType.Vertical]) }
            };
        }

        /// <summary>
        /// Destructor that relieves an instance of memory and deletes a specified borders (the object itself).
        /// </summary>
        ~Borders()
        {
            // This only drops the reference to the Aspose collection.
            if (Self != null)
            {
                Self = null;
            }
        }

        public virtual Aspose.Cells.BorderCollection Self
        {
            get;
            set;
        }

        /// <summary>
        /// ApplyBorder throws KeyNotFoundException for an index not in this dictionary.
        /// </summary>
        public Dictionary<BorderIndex, IBorder> IndexedBorders
        {
            get;
            set;
        }

        /// <summary>
        /// A method which serves for applying a certain border to the object.
        /// </summary>
        /// <param name="index"> A border index that defines position of the border of range. </param>
        /// <param name="lineStyle"> The style of the line and its size that forms the edge. </param>
        /// <param name="color"> The color of a relevant line. </param>
        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorder(BorderIndex index, LineStyle lineStyle = LineStyle.Thin, Weight weight = Weight.Thin,
           Color? color = null) => throw new NotImplementedException();

        /// <summary>
        /// A method which serves for applying a certain border to the object. It applies border style combining border size and line style in one variable.
        /// </summary>
        /// <param name="index"> A border index that defines position of the boder of range. </param>
        /// <param name="lineWeightStyle"> The style of the line that forms the edge </param>
        /// <param name="color"> The color of a relevant line. </param>
        public void ApplyBorder(BorderIndex index, LineWeightStyle lineWeightStyle,
          Color? color = null) =>
            IndexedBorders[index].ApplyBorder(lineWeightStyle, color ?? Color.Black);

        /// <summary>
        /// A method which serves for duplicating certain border properties to the object.
        /// </summary>
        /// <param name="source"> The original border, to whose properties the object will adapt. </param>
        public void DuplicateAllBorders(IBorders source)
        {
            // Positions are taken from the source. A key the source has but this instance lacks
            // throws.
            foreach (var pair in source.IndexedBorders)
            {
                IndexedBorders[pair.Key].DuplicateBorderProperties(pair.Value);
            }
        }

        /// <summary>
        /// A method which gets allLines.
        /// </summary>
        /// <returns> All IBorders. </returns>
        public IEnumerable<IBorder> GetAllBorders()
        {
            // This walks every BorderType value, not only the eight indexed ones. It yields new
            // wrappers rather than the instances in IndexedBorders.
            foreach (BorderType borderType in Enum.GetValues(typeof(BorderType)))
            {
                if (Self[borderType] != null)
                {
                    yield return new Border(Self[borderType]);
                }
            }
        }
        
        /// <summary>
        /// A method for removing the borders.
        /// </summary>
        public void RemoveAllBorders()
        {
            // Each border is set to NoLine, and through ApplyBorder its color is also reset to
            // black.
            foreach(var b in this.IndexedBorders.Values)
            {
                b.RemoveBorder();
            }
        }
    }
}
