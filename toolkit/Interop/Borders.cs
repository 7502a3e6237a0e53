/*
 * Wraps Excel's Borders collection. At construction it creates one Border wrapper for each index
 * in TypeLookup.Borders.BorderIndexes, and all later calls go through that dictionary instead of
 * the collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using XlInterface;

namespace Interop
{
    public class Borders : IBorders<Microsoft.Office.Interop.Excel.Borders>
    {
        public Borders(Microsoft.Office.Interop.Excel.Borders borders)
        {
            Self = borders;
            IndexedBorders = TypeLookup.Borders.BorderIndexes.ToDictionary(
                pair => pair.Key, pair => (IBorder)new Border(Self[pair.Value]));
        }

        public Microsoft.Office.Interop.Excel.Borders Self { get; }

        /// <summary>
        /// Because the setter can replace this dictionary, the methods below act on whatever
        /// entries it holds; an index missing from it throws KeyNotFoundException.
        /// </summary>
        public Dictionary<BorderIndex, IBorder> IndexedBorders { get; set; }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorder(BorderIndex index, LineStyle lineStyle = LineStyle.Continuous, Weight weight = Weight.Thin, Color? color = null)
        {
            IndexedBorders[index].ApplyBorder(lineStyle, weight, color ?? Color.Black);
        }

        public void ApplyBorder(BorderIndex index, LineWeightStyle lineWeightStyle, Color? color = null)
        {
            IndexedBorders[index].ApplyBorder(lineWeightStyle, color ?? Color.Black);
        }

        public void DuplicateAllBorders(IBorders source)
        {
            foreach (var pair in source.IndexedBorders)
            {
                // Loops over the source's indexes, so each one must also exist here; indexes found
                // only here keep their current borders.
                IndexedBorders[pair.Key].DuplicateBorderProperties(pair.Value);
            }
        }

        public IEnumerable<IBorder> GetAllBorders()
        {
            return IndexedBorders.Values;
        }

        public void RemoveAllBorders()
        {
            foreach (var border in IndexedBorders.Values)
            {
                border.RemoveBorder();
            }
        }
    }
}
