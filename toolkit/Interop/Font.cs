/*
 * Wraps an Excel font and exposes its properties as .NET types, converting OLE colour integers to
 * System.Drawing.Color and reducing the underline style to a yes/no flag.
 */
using System;
using System.Drawing;

namespace Interop
{
    public class Font
    {
        public Font(Microsoft.Office.Interop.Excel.Font font)
        {
            Self = font;
        }

        public virtual bool Bold
        {
            get => Self.Bold;
            set => Self.Bold = value;
        }

        public virtual Color Color
        {
            // The cast expects the returned object to hold a double; it is narrowed to int and
            // then read by FromOle as an OLE colour value.
            get => ColorTranslator.FromOle((int)(double)Self.Color);
            set => Self.Color = ColorTranslator.ToOle(value);
        }

        public bool Italic
        {
            get => Self.Italic;
            set => Self.Italic = value;
        }

        public virtual double Size
        {
            get => Self.Size;
            set => Self.Size = value;
        }

        public virtual string Style
        {
            get => Self.FontStyle;
            set => Self.FontStyle = value;
        }

        public virtual bool Underline
        {
            // Reads true only when the style is neither none nor single accounting, so a double
            // underline reads true; the non-short-circuit & evaluates both comparisons.
            get => (bool)(Convert.ToInt32(Self.Underline) != Convert.ToInt32(Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleNone))
                   & (bool)(Convert.ToInt32(Self.Underline) != Convert.ToInt32(Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleSingleAccounting));
            set => Self.Underline = value;
        }

        public virtual Microsoft.Office.Interop.Excel.Font Self { get; }
    }
}
