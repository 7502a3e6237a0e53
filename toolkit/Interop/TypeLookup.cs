/*
 * Holds two-way lookup tables between the program's border enums (line style, weight and border
 * edge) and the matching Excel interop enums. The forward dictionaries are written out by hand.
 * The reverse ones are built from them with Flip, so a new pair only needs adding once, to the
 * forward table.
 */
using System;
using System.Collections.Generic;
using ms = Microsoft.Office.Interop.Excel;

namespace Interop {
    public static class TypeLookup {
        public static class Borders {
            /// <summary>
            /// DashSlant pairs with Excel's slant dash-dot style. Reading it back through
            /// LineStylesFlipped returns DashSlant again.
            /// </summary>
            public static Dictionary<XlInterface.LineStyle, ms.XlLineStyle> LineStyles { get; } = new() {
                { XlInterface.LineStyle.None, ms.XlLineStyle.xlLineStyleNone },
                { XlInterface.LineStyle.Continuous, ms.XlLineStyle.xlContinuous },
                { XlInterface.LineStyle.Dash, ms.XlLineStyle.xlDash },
                { XlInterface.LineStyle.DashDot, ms.XlLineStyle.xlDashDot },
                { XlInterface.LineStyle.DashDotDot, ms.XlLineStyle.xlDashDotDot },
                { XlInterface.LineStyle.DashSlant, ms.XlLineStyle.xlSlantDashDot },
                { XlInterface.LineStyle.Dot, ms.XlLineStyle.xlDot },
                { XlInterface.LineStyle.Double, ms.XlLineStyle.xlDouble },
            };

            public static Dictionary<XlInterface.Weight, ms.XlBorderWeight> Weights { get; } = new() {
                { XlInterface.Weight.Hairline, ms.XlBorderWeight.xlHairline },
                { XlInterface.Weight.Thin, ms.XlBorderWeight.xlThin },
                { XlInterface.Weight.Medium, ms.XlBorderWeight.xlMedium },
                { XlInterface.Weight.Thick, ms.XlBorderWeight.xlThick },
            };

            /// <summary>
            /// Top, Right, Bottom and Left are the outer edges of a range. Horizontal and Vertical
            /// are the lines inside it.
            /// </summary>
            public static Dictionary<XlInterface.BorderIndex, ms.XlBordersIndex> BorderIndexes { get; } = new() {
                { XlInterface.BorderIndex.Top, ms.XlBordersIndex.xlEdgeTop },
                { XlInterface.BorderIndex.Right, ms.XlBordersIndex.xlEdgeRight },
                { XlInterface.BorderIndex.Bottom, ms.XlBordersIndex.xlEdgeBottom },
                { XlInterface.BorderIndex.Left, ms.XlBordersIndex.xlEdgeLeft },
                { XlInterface.BorderIndex.Horizontal, ms.XlBordersIndex.xlInsideHorizontal },
                { XlInterface.BorderIndex.Vertical, ms.XlBordersIndex.xlInsideVertical },
                { XlInterface.BorderIndex.DiagonalUp, ms.XlBordersIndex.xlDiagonalUp },
                { XlInterface.BorderIndex.DiagonalDown, ms.XlBordersIndex.xlDiagonalDown },
            };

            /// <summary>
            /// Static initializers run in textual order. These flipped tables must therefore stay
            /// below the tables they invert, or Flip would enumerate an uninitialized null table.
            /// </summary>
            public static Dictionary<ms.XlLineStyle, XlInterface.LineStyle> LineStylesFlipped { get; } =
                Flip(LineStyles);

            public static Dictionary<ms.XlBorderWeight, XlInterface.Weight> WeightsFlipped { get; } = Flip(Weights);

            public static Dictionary<ms.XlBordersIndex, XlInterface.BorderIndex> BorderIndexFlipped { get; } =
                Flip(BorderIndexes);
        }

        /// <summary>
        /// Extension method that inverts a dictionary by swapping keys and values. Every table here
        /// has distinct values, so each flipped table has exactly as many entries as its source.
        /// </summary>
        public static Dictionary<TValue, TKey> Flip<TKey, TValue>(this IDictionary<TKey, TValue> source) {
            var dict = new Dictionary<TValue, TKey>();
            foreach (var kvp in source) {
                // When several keys share a value, the first one met in enumeration wins and later
                // ones are skipped instead of throwing on a duplicate key. For example, {A→1, B→1}
                // flips to {1→A}.
                if (!dict.ContainsKey(kvp.Value)) {
                    dict.Add(kvp.Value, kvp.Key);
                }
            }
            return dict;
        }
    }
}
