using System.Collections.Generic;
using System.Drawing;

namespace XlInterface
{
    /// <summary>Interface for Range.Borders used in Excel.</summary>
    public interface IBorders
    {
        /// <summary>A dictionary containing all the IBorder objects in the border collection. The keys are the <see cref="BorderIndex"/>s, value being the <see cref="IBorder"/>.</summary>
        Dictionary<BorderIndex, IBorder> IndexedBorders { get; set; }

        /// <summary>Applies a border to all applicable indices of a <see cref="IBorders"/>, using a given line style, weight and colour.</summary>
        /// <param name="index">The index of the <see cref="IBorder"/> in the <see cref="IBorders"/> whose line style, weight and color are to be changed.</param>
        /// <param name="lineStyle">Style of line.</param>
        /// <param name="weight">Weight of line.</param>
        /// <param name="color">Colour of line.</param>
        [System.Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        void ApplyBorder(BorderIndex index, LineStyle lineStyle = LineStyle.Continuous, Weight weight = Weight.Thin, Color? color = null);

        /// <summary>Applies a border to all applicable indices of a <see cref="IBorders"/>, using a given line style, weight and colour.</summary>
        /// <param name="index">The index of the <see cref="IBorder"/> in the <see cref="IBorders"/> whose line style, weight and color are to be changed.</param>
        /// <param name="lineWeightStyle">Line style and weight of line.</param>
        /// <param name="color">Colour of line. If null, will use the default black colour.</param>
        void ApplyBorder(BorderIndex index, LineWeightStyle lineWeightStyle, Color? color = null);

        /// <summary>Duplicates the border properties from a source to the border's it is applied to.</summary>
        /// <param name="source">Source <see cref="IBorders"/>.</param>
        void DuplicateAllBorders(IBorders source);

        /// <summary>Gets the collection of all borders.</summary>
        /// <returns>Collection of the <see cref="IBorder"/>.</returns>
        IEnumerable<IBorder> GetAllBorders();

        /// <summary>Remove all borders in a <see cref="IBorders"/>.</summary>
        void RemoveAllBorders();
    }

    /// <inheritdoc />
    public interface IBorders<TBorders> : IBorders
    {
        /// <summary>
        /// Typed access to this collection as TBorders. IndexedBorders is a Dictionary keyed by
        /// BorderIndex, so it holds at most one IBorder per index, and assigning the setter
        /// replaces the whole map. The obsolete ApplyBorder overload is still inherited. The
        /// LineWeightStyle overload is the one to call, and a null colour there means black.
        /// </summary>
        TBorders Self { get; }
    }
}
