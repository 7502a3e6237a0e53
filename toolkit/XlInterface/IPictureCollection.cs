using System.IO;

namespace XlInterface
{
    /// <summary>Interface for a PictureCollection in Microsoft Excel. Wraps the PictureCollection datatype in Excel VBA.</summary>
    public interface IPictureCollection
    {
        /// <summary>Gets the number of <see cref="IPicture"/> s in a <see cref="IPictureCollection"/>.</summary>
        int Count { get; }

        /// <summary>Gets the <see cref="IPicture"/> by the <paramref name="index" /> given.</summary>
        /// <param name="index">The index to use to select the picture.</param>
        /// <returns>Picture that was selected.</returns>
        IPicture this[int index] { get; }

        /// <summary>Removes the picture at the position and of <paramref name="index"/> given.</summary>
        /// <param name="index">The index of the picture to remove.</param>
        void RemoveAt(int index);

        /// <summary>Adds a picture with given upper left row, upper left column, a <see cref="Stream" /> of the picture, width and height scale.</summary>
        /// <param name="upperLeftRow">The upper left row to place the picture.</param>
        /// <param name="upperLeftColumn">The upper left column to place the picture.</param>
        /// <param name="stream">The <see cref="Stream"/> picture to add.</param>
        /// <param name="widthScale">The new width scale to apply to the picture.</param>
        /// <param name="heightScale">The new height scale to apply to the picture.</param>
        /// <returns>The index of the added <see cref="IPicture" />.</returns>
        int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale);

        /// <summary>Clears all <see cref="IPicture"/> from the <see cref="IPictureCollection"/>.</summary>
        void Clear();
    }

    /// <inheritdoc />
    public interface IPictureCollection<TPictureCollection> : IPictureCollection
    {
        /// <summary>
        /// Typed access to this collection as TPictureCollection. Add returns the index of the new
        /// picture. That index is what the indexer and RemoveAt expect. The width and height scales
        /// are whole numbers, not fractions.
        /// </summary>
        TPictureCollection Self { get; }
    }
}
