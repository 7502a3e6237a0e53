/*
 * Wraps a cell comment together with the cell it is attached to. Text maps to the comment's Note.
 * Size is exposed in centimetres, inches and pixels, each passed straight to the matching library
 * property.
 */
namespace Aspose
{
    using XlInterface;

    public class Comment : IComment<Cells.Comment>
    {
        public IRange Cell { get; }

        public Cells.Comment Self { get; }

        /// <summary>
        /// Takes the anchor cell directly, with no lookup.
        /// </summary>
        public Comment(Cells.Comment comment, Cell cell)
        {
            Cell = cell;
            Self = comment;
        }

        /// <summary>
        /// The comment's row and column are each shifted by one before GetCell. For example, Row 0
        /// and Column 2 ask for GetCell(1, 3).
        /// </summary>
        public Comment(Cells.Comment comment, IWorksheet worksheet)
        {
            Cell = worksheet.GetCell(comment.Row + 1, comment.Column + 1);
            Self = comment;
        }

        #region IComment Implementation

        public string Text
        {
            get => Self.Note;
            set => Self.Note = value;
        }

        public bool IsVisible
        {
            get => Self.IsVisible;
            set => Self.IsVisible = value;
        }

        public bool AutoSize
        {
            get => Self.AutoSize;
            set => Self.AutoSize = value;
        }

        public double HeightCm
        {
            get => Self.HeightCM;
            set => Self.HeightCM = value;
        }

        public double WidthCm
        {
            get => Self.WidthCM;
            set => Self.WidthCM = value;
        }

        public double HeightInch
        {
            get => Self.HeightInch; 
            set => Self.HeightInch = value;
        }

        public double WidthInch
        {
            get => Self.WidthInch; 
            set => Self.WidthInch = value;
        }

        /// <summary>
        /// Pixel sizes map to the comment's integer Height and Width.
        /// </summary>
        public int HeightPx
        {
            get => Self.Height;
            set => Self.Height = value;
        }

        public int WidthPx
        {
            get => Self.Width;
            set => Self.Width = value;
        }

        #endregion
    }
}
