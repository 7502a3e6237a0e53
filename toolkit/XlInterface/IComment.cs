namespace XlInterface
{
    /// <summary>Interface for comments in Microsoft Excel.</summary>
    public interface IComment
    {
        /// <summary>Gets the <see cref="IRange"/> cell of this <see cref="IComment"/>.</summary>
        IRange Cell { get; }

        /// <summary>Gets and sets the string value of the body of the <see cref="IComment"/>.</summary>
        string Text { get; set; }

        /// <summary>Gets and sets if the <see cref="IComment"/> is visible.</summary>
        bool IsVisible { get; set; }

        /// <summary>Gets and sets if the <see cref="IComment"/> is auto sized.</summary>
        [System.Obsolete("This has very unpredictable behaviour. Implementations may choose to avoid word wrapping, leading to very wide comments (eg. 500cm+ in Excel, which causes the scrollbars to shrink and the model to expand to a huge size).")]
        bool AutoSize { get; set; }

        /// <summary>Gets and sets the height of the <see cref="IComment"/> in centimetres.</summary>
        double HeightCm { get; set; }

        /// <summary>Gets and sets the width of the <see cref="IComment"/> in centimetres.</summary>
        double WidthCm { get; set; }

        /// <summary>Gets and sets the height of the <see cref="IComment"/> in inches.</summary>
        double HeightInch { get; set; }

        /// <summary>Gets and sets the width of the <see cref="IComment"/> in inches.</summary>
        double WidthInch { get; set; }

        /// <summary>Gets and sets the height of the <see cref="IComment"/> in pixels.</summary>
        int HeightPx { get; set; }

        /// <summary>Gets and sets the width of the <see cref="IComment"/> in pixels.</summary>
        int WidthPx { get; set; }
    }

    /// <inheritdoc />
    public interface IComment<TComment> : IComment
    {
        /// <summary>
        /// Typed access to this comment as TComment. Size can be read or set in centimetres, inches
        /// or pixels. One inch is 2.54 cm, so WidthInch 2 and WidthCm 5.08 describe the same width.
        /// AutoSize stays obsolete here too.
        /// </summary>
        TComment Self { get; }
    }
}
