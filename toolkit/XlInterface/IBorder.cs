using System.Drawing;

namespace XlInterface
{
    /// <summary>Excel interface for a Border object.</summary>
    public interface IBorder
    {
        /// <summary>Represents the line style of the <see cref="IBorder"/>.</summary>
        LineWeightStyle LineWeightStyle { get; set; }

        /// <summary>Represents the line style of the <see cref="IBorder"/>.</summary>
        [System.Obsolete("Use LineWeightStyle property instead")]
        LineStyle LineStyle { get; set; }

        /// <summary>Represents the weight of the <see cref="IBorder"/>.</summary>
        [System.Obsolete("Use LineWeightStyle property instead")]
        Weight Weight { get; set; }

        /// <summary>Represents the colour of the <see cref="IBorder"/>.</summary>
        Color Color { get; set; }

        /// <summary>Applies the line wight, line style and colours to a border.</summary>
        /// <param name="lineStyle">Style of the line.</param>
        /// <param name="weight">Weight of the line.</param>
        /// <param name="color">Colour of the line.</param>
        [System.Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        void ApplyBorder(LineStyle lineStyle, Weight weight, Color color);

        /// <summary>Applies the <paramref name="lineWeightStyle" /> line wight and line style and the <paramref name="color" /> to the border.</summary>
        /// <param name="lineWeightStyle">The line style and weight of the border.</param>
        /// <param name="color">Colour of the line. If null, will use the default black colour.</param>
        void ApplyBorder(LineWeightStyle lineWeightStyle, Color? color = null);

        /// <summary>Duplicates the line wight and line style and colours to the border applied to.</summary>
        /// <param name="sourceBorder">Border to duplicate to the current border.</param>
        void DuplicateBorderProperties(IBorder sourceBorder);

        /// <summary>Removes the border from the range applied to.</summary>
        void RemoveBorder();
    }

    /// <inheritdoc />
    public interface IBorder<TBorders> : IBorder
    {
        /// <summary>
        /// Typed access to this border as TBorders, for code that needs more than IBorder exposes.
        /// The obsolete LineStyle, Weight and three-argument ApplyBorder are inherited here as
        /// well. New code should set LineWeightStyle, which covers both style and weight in one
        /// value. ApplyBorder with a null colour falls back to black.
        /// </summary>
        TBorders Self { get; }
    }
}
