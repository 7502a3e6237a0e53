/*
 * Wraps an Excel Characters object and exposes its font. The COM object is released from a
 * finalizer.
 */
using System.Runtime.InteropServices;

namespace Interop
{
    public class Characters
    {
        public Characters(Microsoft.Office.Interop.Excel.Characters characters)
        {
            Self = characters;
        }

        ~Characters()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        public virtual Microsoft.Office.Interop.Excel.Characters Self { get; }

        /// <summary>
        /// Each read builds a new Font wrapper around the COM font.
        /// </summary>
        public virtual Font Font
        {
            get
            {
                return new Font(this.Self.Font);
            }
        }

        /// <summary>
        /// Goes straight to the COM font, with no wrapper object.
        /// </summary>
        public virtual bool FontBold
        {
            get
            {
                return this.Self.Font.Bold;
            }
            set
            {
                this.Self.Font.Bold = value;
            }
        }
    }
}
