namespace XlInterface
{
    /// <summary>Interface for a Microsoft Excel Shape.</summary>
    public interface IShape
    {
        /// <summary>Gets and sets the font name.</summary>
        string FontName { get; set; }

        /// <summary>Gets and sets if font is bolded.</summary>
        bool FontBold { get; set; }

        /// <summary>Gets and sets the height of the shape.</summary>
        int Height { get; set; }

        /// <summary>Gets and sets the left side of the shape in coordinate format.</summary>
        int Left { get; set; }

        /// <summary>Gets and sets the upper left column of the shape.</summary>
        int UpperLeftColumn { get; set; }

        /// <summary>Gets and sets the upperleft row of the shape.</summary>
        int UpperLeftRow { get; set; }

        /// <summary>Gets and sets the text the shape contains.</summary>
        string Text { get; set; }

        /// <summary>Gets and sets the macro name of the shape.</summary>
        string MacroName { get; set; }

        /// <summary>Gets and sets the top left of the shape.</summary>
        int Top { get; set; }

        /// <summary>Gets and sets the width of the shape.</summary>
        int Width { get; set; }
    }

    /// <inheritdoc />
    public interface IShape<TShape> : IShape
    {
        /// <summary>
        /// Typed access to this shape as TShape. Position is exposed both as UpperLeftRow and
        /// UpperLeftColumn and as Top and Left coordinates, all of them settable.
        /// </summary>
        TShape Self { get; }
    }
}
