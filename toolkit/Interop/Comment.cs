/*
 * Wraps an Excel cell comment together with the range it belongs to, and passes text, visibility
 * and size straight through to the underlying COM comment and its shape. Sizes in centimetres and
 * inches are converted to and from points with the application's own conversion functions.
 */
using XlInterface;

namespace Interop
{
    public class Comment : IComment<Microsoft.Office.Interop.Excel.Comment>
    {
        public IRange Cell { get; }

        public Microsoft.Office.Interop.Excel.Comment Self { get; }

        public Comment(Microsoft.Office.Interop.Excel.Comment comment, IRange cell)
        {
            Self = comment;

            Cell = cell;
        }

        /// <summary>
        /// A new Shape wrapper is built on every read, and if Self is null the wrapper receives
        /// null.
        /// </summary>
        public virtual Shape Shape => new Shape(Self?.Shape);

        public string Text
        {
            // Text is a COM method: called with no argument it returns the text, and called with a
            // value it writes it.
            get => Self.Text();
            set => Self.Text(value);
        }

        public bool IsVisible
        {
            get => Self.Visible;
            set => Self.Visible = value;
        }

        public bool AutoSize
        {
            get => Self.Shape.TextFrame.AutoSize;
            set => Self.Shape.TextFrame.AutoSize = value;
        }

        public double HeightCm
        {
            // Points divided by the points in one centimetre gives centimetres, so a 56.7-point
            // shape at 28.35 points per centimetre reads as 2.0.
            get => Self.Shape.Height / Self.Application.CentimetersToPoints(1);
            // The conversion yields a double, which is narrowed to float to match the shape's
            // single-precision Height.
            set => Self.Shape.Height = (float)Self.Application.CentimetersToPoints(value);
        }

        public double WidthCm
        {
            get => Self.Shape.Width / Self.Application.CentimetersToPoints(1);
            set => Self.Shape.Width = (float)Self.Application.CentimetersToPoints(value);
        }

        public double HeightInch
        {
            // A 144-point shape at 72 points per inch reads as 2.0.
            get => Self.Shape.Height / Self.Application.InchesToPoints(1);
            set => Self.Shape.Height = (float)Self.Application.InchesToPoints(value);
        }

        public double WidthInch
        {
            get => Self.Shape.Width / Self.Application.InchesToPoints(1);
            set => Self.Shape.Width = (float)Self.Application.InchesToPoints(value);
        }

        public int HeightPx
        {
            // The cast truncates, so a height of 40.9 reads as 40.
            get => (int) Self.Shape.Height;
            set => Self.Shape.Height = value;
        }

        public int WidthPx
        {
            get => (int) Self.Shape.Width;
            set => Self.Shape.Width = value;
        }
    }
}
