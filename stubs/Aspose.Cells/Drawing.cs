// Stands in for Aspose.Cells.Drawing: shapes, buttons and form controls (kept in memory only: ClosedXML can't
// hold them) and pictures (ClosedXML's worksheet pictures).
namespace Aspose.Cells.Drawing
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ClosedXML.Excel;

    public class Shape
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public Font Font { get; } = new Font();

        public int Height { get; set; }

        public int Width { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int UpperLeftRow { get; set; }

        public int UpperLeftColumn { get; set; }

        public string MacroName { get; set; }

        public TextAlignmentType TextHorizontalAlignment { get; set; }

        public TextAlignmentType TextVerticalAlignment { get; set; }
    }

    public class Button : Shape { }

    public class ComboBox : Shape { }

    public class CheckBox : Shape { }

    public class Spinner : Shape { }

    public class ListBox : Shape { }

    public class RadioButton : Shape { }

    public class GroupBox : Shape { }

    public class Label : Shape { }

    public class ScrollBar : Shape { }

    public class TextBox : Shape { }

    public class ShapeCollection : IEnumerable<Shape>
    {
        private readonly List<Shape> shapes = new List<Shape>();

        public int Count => shapes.Count;

        public Shape this[int index] => shapes[index];

        public Button AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            var button = new Button
            {
                Name = "Button " + (shapes.Count + 1),
                UpperLeftRow = upperLeftRow, Top = top, UpperLeftColumn = upperLeftColumn, Left = left, Height = height, Width = width,
            };
            shapes.Add(button);
            return button;
        }

        public void DeleteShape(Shape shape) => shapes.Remove(shape);

        public IEnumerator<Shape> GetEnumerator() => shapes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Picture
    {
        internal Picture(ClosedXML.Excel.Drawings.IXLPicture picture)
        {
            X = picture;
        }

        internal ClosedXML.Excel.Drawings.IXLPicture X { get; }

        public int UpperLeftRow => X.TopLeftCell.Address.RowNumber - 1;

        public int UpperLeftColumn => X.TopLeftCell.Address.ColumnNumber - 1;

        public string Name
        {
            get => X.Name;
            set => X.Name = value;
        }
    }

    public class PictureCollection
    {
        private readonly Worksheet sheet;

        internal PictureCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private List<ClosedXML.Excel.Drawings.IXLPicture> All => sheet.X.Pictures.ToList();

        public int Count => All.Count;

        public Picture this[int index] => new Picture(All[index]);

        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
        {
            var picture = sheet.X.AddPicture(stream).MoveTo(sheet.X.Cell(upperLeftRow + 1, upperLeftColumn + 1));
            picture.ScaleWidth(widthScale / 100.0);
            picture.ScaleHeight(heightScale / 100.0);
            return All.IndexOf(picture);
        }

        public void RemoveAt(int index) => All[index].Delete();

        public void Clear() => All.ForEach(p => p.Delete());
    }
}
