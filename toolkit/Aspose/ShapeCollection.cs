/*
 * Wraps a spreadsheet library shape collection behind the XlInterface shape-collection contract,
 * exposing its count, its buttons wrapped as IShape, bulk deletion and button creation. Buttons
 * are created either by copying another IShape's position, size, font, text and macro, or from raw
 * position numbers; either way the new button's text is centered both ways and it is returned
 * wrapped.
 */
using System.Linq;
using XlInterface;

namespace Aspose
{
    public class ShapeCollection : IShapeCollection<Cells.Drawing.ShapeCollection>
    {
        public Cells.Drawing.ShapeCollection Self { get; }

        public int Count => Self.Count;

        public System.Collections.Generic.IEnumerable<IShape> Buttons =>
            Self.OfType<Cells.Drawing.Button>().Select(b => (IShape) new Button(b));


        public void DeleteShapes()
        {
            // Deleting from a ToList snapshot avoids changing the collection while it is being
            // enumerated.
            foreach (var sh in Self.ToList()) Self.DeleteShape(sh);
        }

        public ShapeCollection(Cells.Drawing.ShapeCollection shapeCollection)
        {
            Self = shapeCollection;
        }

        public IShape AddButton(IShape button)
        {
            var but = Self.AddButton(button.UpperLeftRow, button.Top, button.UpperLeftColumn,
                button.Left, button.Height, button.Width);
            but.Font.Name = button.FontName;
            but.Font.IsBold = button.FontBold;
            but.Text = button.Text;
            but.TextHorizontalAlignment = Cells.TextAlignmentType.Center;
            but.TextVerticalAlignment = Cells.TextAlignmentType.Center;
            if (button.MacroName != null)
            {
                // A workbook-qualified macro keeps only the text after the first '!', so
                // "Tools.xlsm!Run" is stored as "Run"; an unqualified name is kept as given.
                if (button.MacroName.Contains("!"))
                    but.MacroName = button.MacroName.Split('!')[1];
                else
                    but.MacroName = button.MacroName;
            }

            return new Button(but);
        }

        public IShape AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            var but = Self.AddButton(upperLeftRow, top, upperLeftColumn, left, height, width);
            but.TextHorizontalAlignment = Cells.TextAlignmentType.Center;
            but.TextVerticalAlignment = Cells.TextAlignmentType.Center;
            return new Button(but);
        }
    }
}
