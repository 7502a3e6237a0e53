/*
 * Wraps an Excel worksheet tab, exposes its colour as a System.Drawing.Color, and releases the COM
 * object when the wrapper is finalized.
 */
using System.Runtime.InteropServices;
using ms = Microsoft.Office.Interop.Excel;

namespace Interop {
    public class Tab {
        public Tab(ms.Tab tab) {
            Self = tab;
        }

        ~Tab() {
            if (Self is not null) {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        public virtual ms.Tab Self { get; }

        public virtual System.Drawing.Color Color {
            // The interop colour comes back as an object. It is unboxed as a double and then
            // truncated to an OLE integer.
            get => System.Drawing.ColorTranslator.FromOle((int)(double)Self.Color);
            set => Self.Color = System.Drawing.ColorTranslator.ToOle(value);
        }
    }
}
