/*
 * Wraps a fill, converting its colour through OLE values and using colour index -4142 as the
 * marker that IsNoFill checks and SetNoFill writes.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Interop
{
    public class Interior
    {
        public Interior(Microsoft.Office.Interop.Excel.Interior interior)
        {
            Self = interior;
        }

        ~Interior()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        public bool IsNoFill()
        {
            return Self.ColorIndex == -4142;
        }

        public void SetNoFill()
        {
            Self.ColorIndex = -4142;
        }

        public virtual Microsoft.Office.Interop.Excel.Interior Self { get; }

        public virtual Color Color
        {
            // As with Font.Color, the cast expects the returned object to hold a double before
            // narrowing to int.
            get => ColorTranslator.FromOle((int)(double)Self.Color);
            set => Self.Color = ColorTranslator.ToOle(value);
        }
    }
}
