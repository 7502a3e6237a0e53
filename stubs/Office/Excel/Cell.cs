// Part of the Excel stand-in (Microsoft.Office.Interop.Excel): what one cell holds, and the Font, Interior, Border,
// Comment and Shape objects over it. Colours are kept as Excel gives them: OLE (BGR) numbers, as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class CellData
    {
        public object Value;
        public string Formula;
        public string NumberFormat = "General";
        public FontData Font = new FontData();
        public double? FillColor;
        public int HorizontalAlignment = (int)XlHAlign.xlHAlignGeneral;
        public int IndentLevel;
        public CommentClass Comment;
        public Dictionary<XlBordersIndex, BorderData> Borders = new Dictionary<XlBordersIndex, BorderData>();
        public int? ValidationType;
        public string ValidationFormula;
        public string Hyperlink;

        public bool IsEmpty => Value == null && Formula == null;

        public CellData Clone()
        {
            var copy = (CellData)MemberwiseClone();
            copy.Font = (FontData)Font.Clone();
            copy.Borders = Borders.ToDictionary(b => b.Key, b => (BorderData)b.Value.Clone());
            copy.Comment = null;
            return copy;
        }
    }

    public class FontData : ICloneable
    {
        public bool Bold;
        public bool Italic;
        public double Color;
        public double Size = 11;
        public string Name = "Calibri";
        public int Underline = (int)XlUnderlineStyle.xlUnderlineStyleNone;

        public object Clone() => MemberwiseClone();
    }

    public class BorderData : ICloneable
    {
        public int LineStyle = (int)XlLineStyle.xlLineStyleNone;
        public int Weight = (int)XlBorderWeight.xlThin;
        public double Color;

        public object Clone() => MemberwiseClone();
    }

    /// <summary>Reads from the range's first cell, writes to all its cells, as Excel does for a uniform range.</summary>
    public abstract class CellPart
    {
        protected CellPart(RangeClass range)
        {
            Range = range;
        }

        protected RangeClass Range { get; }

        protected CellData First => Range.Sheet.Get(Range.Row, Range.Column);

        protected void Set(Action<CellData> set)
        {
            foreach (var (row, column) in Range.Addresses())
            {
                set(Range.Sheet.GetOrAdd(row, column));
            }
        }
    }

    public class FontClass : CellPart, Font
    {
        public FontClass(RangeClass range) : base(range)
        {
        }

        private FontData Data => First?.Font ?? new FontData();
        public dynamic Bold { get => Data.Bold; set => Set(c => c.Font.Bold = Convert.ToBoolean(value)); }
        public dynamic Italic { get => Data.Italic; set => Set(c => c.Font.Italic = Convert.ToBoolean(value)); }
        public dynamic Color { get => Data.Color; set => Set(c => c.Font.Color = Convert.ToDouble(value)); }
        public dynamic Size { get => Data.Size; set => Set(c => c.Font.Size = Convert.ToDouble(value)); }
        public dynamic Name { get => Data.Name; set => Set(c => c.Font.Name = Convert.ToString(value)); }

        public dynamic FontStyle
        {
            get => Data.Bold && Data.Italic ? "Bold Italic" : Data.Bold ? "Bold" : Data.Italic ? "Italic" : "Regular";
            set
            {
                string style = Convert.ToString(value);
                Set(c =>
                {
                    c.Font.Bold = style.Contains("Bold");
                    c.Font.Italic = style.Contains("Italic");
                });
            }
        }

        /// <summary>An XlUnderlineStyle number; true and false stand for single and none, as in Excel.</summary>
        public dynamic Underline
        {
            get => Data.Underline;
            set
            {
                int style = value is bool b
                    ? (int)(b ? XlUnderlineStyle.xlUnderlineStyleSingle : XlUnderlineStyle.xlUnderlineStyleNone)
                    : Convert.ToInt32(value);
                Set(c => c.Font.Underline = style);
            }
        }
    }

    public class InteriorClass : CellPart, Interior
    {
        private const int NoFill = -4142;

        public InteriorClass(RangeClass range) : base(range)
        {
        }

        /// <summary>White when there is no fill, as Excel answers.</summary>
        public dynamic Color { get => First?.FillColor ?? 16777215d; set => Set(c => c.FillColor = Convert.ToDouble(value)); }

        /// <summary>xlColorIndexNone without a fill; with one, the stand-in keeps no palette and answers 0.</summary>
        public dynamic ColorIndex
        {
            get => First?.FillColor == null ? NoFill : 0;
            set
            {
                if (Convert.ToInt32(value) == NoFill)
                {
                    Set(c => c.FillColor = null);
                }
                else
                {
                    throw A1.Unsupported("Interior.ColorIndex (palette)");
                }
            }
        }
    }

    public class DisplayFormatClass : DisplayFormat
    {
        public DisplayFormatClass(RangeClass range)
        {
            // No conditional formats are evaluated: the displayed format is the cells' own.
            Font = new FontClass(range);
            Interior = new InteriorClass(range);
        }

        public Font Font { get; }
        public Interior Interior { get; }
    }

    public class BordersClass : CellPart, Borders
    {
        public BordersClass(RangeClass range) : base(range)
        {
        }

        public Border this[XlBordersIndex Index] => new BorderClass(Range, Index);

        public IEnumerator GetEnumerator() =>
            Enum.GetValues(typeof(XlBordersIndex)).Cast<XlBordersIndex>().Select(i => this[i]).GetEnumerator();
    }

    public class BorderClass : CellPart, Border
    {
        private readonly XlBordersIndex _index;

        public BorderClass(RangeClass range, XlBordersIndex index) : base(range)
        {
            _index = index;
        }

        private BorderData Data => First != null && First.Borders.TryGetValue(_index, out var b) ? b : new BorderData();

        /// <summary>
        /// Each cell of the range gets the border under this index. Excel draws an edge border such
        /// as xlEdgeLeft only along that edge of the range, and the inside borders only between
        /// cells.
        /// </summary>
        private void SetBorder(Action<BorderData> set) => Set(c =>
        {
            if (!c.Borders.TryGetValue(_index, out var b))
            {
                c.Borders[_index] = b = new BorderData();
            }
            set(b);
        });

        public dynamic LineStyle { get => Data.LineStyle; set => SetBorder(b => b.LineStyle = Convert.ToInt32(value)); }
        public dynamic Weight { get => Data.Weight; set => SetBorder(b => b.Weight = Convert.ToInt32(value)); }
        public dynamic Color { get => Data.Color; set => SetBorder(b => b.Color = Convert.ToDouble(value)); }
    }

    public class CommentClass : Comment
    {
        private readonly Action _delete;
        private string _text;

        public CommentClass(Application application, string text, Action delete)
        {
            Application = application;
            _text = text;
            _delete = delete;
        }

        public Application Application { get; }
        public Shape Shape { get; } = new ShapeClass { Width = 96, Height = 55.5f };
        public bool Visible { get; set; }

        /// <summary>Reads the text, or with Text given writes it (from Start; replacing the rest unless Overwrite is false).</summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            if (!Indexed<object>.IsMissing(Text))
            {
                var start = Indexed<object>.IsMissing(Start) ? 1 : Convert.ToInt32(Start);
                var head = _text.Substring(0, Math.Min(start - 1, _text.Length));
                var tail = Overwrite is false && start - 1 < _text.Length ? _text.Substring(start - 1) : "";
                _text = head + Text + tail;
            }
            return _text;
        }

        public void Delete() => _delete();
    }

    public class ShapeClass : Shape
    {
        public float Height { get; set; }
        public float Width { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public XlPlacement Placement { get; set; } = XlPlacement.xlMoveAndSize;
        public TextFrame TextFrame { get; } = new TextFrameClass();
        public FillFormat Fill { get; } = new FillFormatClass();

        private class TextFrameClass : TextFrame
        {
            public bool AutoSize { get; set; }

            public Characters Characters(object Start = null, object Length = null) => throw A1.Unsupported("TextFrame.Characters (rich text)");
        }

        private class FillFormatClass : FillFormat, ColorFormat
        {
            public ColorFormat BackColor => this;
            public int RGB { get; set; } = 16777215;
        }
    }
}
