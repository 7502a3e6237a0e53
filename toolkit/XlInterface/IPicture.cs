namespace XlInterface
{
    /// <summary>Interface for a Picture object in Microsoft Excel. Wraps the Picture datatype in Excel VBA.</summary>
    public interface IPicture
    {
        /// <summary>Gets the upperleft column index position of the picture.</summary>
        int UpperLeftColumn { get; }

        /// <summary>Gets the upperleft row index position of the picture.</summary>
        int UpperLeftRow { get; }

        /// <summary>Gets the name of the picture.</summary>
        string Name { get; set; }
    }

    /// <inheritdoc />
    public interface IPicture<TPicture> : IPicture
    {
        /// <summary>
        /// Typed access to this picture as TPicture. Position can only be read here, and only Name
        /// can be changed.
        /// </summary>
        TPicture Self { get; }
    }
}
