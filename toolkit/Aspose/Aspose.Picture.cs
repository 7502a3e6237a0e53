/*
 * Picture wraps one drawing picture; its anchor row and column are read-only and its name is
 * writable. PictureCollection wraps a picture collection and forwards count, indexing, add, remove
 * and clear to it.
 */
using XlInterface;

namespace Aspose
{
    using System.IO;

    using AspCells = Cells.Drawing;

    public class Picture : IPicture<AspCells.Picture>
    {
		public AspCells.Picture Self { get; }

		public Picture(AspCells.Picture picture)
		{
			Self = picture;
		}

		public int UpperLeftColumn
		{
			get
			{
				return Self.UpperLeftColumn;
			}
		}

		public int UpperLeftRow
		{
			get
			{
				return Self.UpperLeftRow;
			}
		}

		public string Name
		{
			get
			{
				return Self.Name;
			}

			set
			{
				Self.Name = value;
			}
		}
	}

	public class PictureCollection : IPictureCollection<AspCells.PictureCollection>
    {
        public AspCells.PictureCollection Self { get; }

        public PictureCollection(AspCells.PictureCollection pictures)
        {
            Self = pictures;
        }

        public int Count => Self.Count;

        /// <summary>
        /// Builds a new wrapper on every access, so two reads of the same index give distinct
        /// objects over the same underlying picture.
        /// </summary>
        public IPicture this[int index] => new Picture(Self[index]);

        public void RemoveAt(int index)
		{
			Self.RemoveAt(index);
		}

		/// <summary>
		/// Arguments are forwarded in row-then-column order, and the index the collection returns
		/// is passed back.
		/// </summary>
		public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
		{
			return Self.Add(upperLeftRow, upperLeftColumn, stream, widthScale, heightScale);
		}

		public void Clear()
		{
			Self.Clear();
		}
	}
}
