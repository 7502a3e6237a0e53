/*
 * Wraps an Excel interop shape so that its size, position, placement and fill colour can be read
 * and written as double, as the program's own Placement enum and as System.Drawing.Color. The four
 * geometry properties tolerate a null wrapped shape: they read as 0 and ignore writes. Placement
 * and colour go straight to the wrapped object without that check. Every member is virtual.
 */
using System.Drawing;
using Microsoft.Office.Interop.Excel;

namespace Interop {
    public class Shape {
        public Shape(Microsoft.Office.Interop.Excel.Shape shape) {
            Self = shape;
        }

        public virtual Microsoft.Office.Interop.Excel.Shape Self { get; }

        /// <summary>
        /// Reads widen the interop float to double, and writes narrow back to float. A value such
        /// as 10.123456789 is therefore stored as roughly 10.123457. The same holds for Left, Top
        /// and Width.
        /// </summary>
        public virtual double Height {
            get => Self?.Height ?? 0d;
            set {
                if (Self is not null) {
                    Self.Height = (float)value;
                }
            }
        }

        public virtual double Left {
            get => Self?.Left ?? 0d;
            set {
                if (Self is not null) {
                    Self.Left = (float)value;
                }
            }
        }

        public virtual double Top {
            get => Self?.Top ?? 0d;
            set {
                if (Self is not null) {
                    Self.Top = (float)value;
                }
            }
        }

        public virtual double Width {
            get => Self?.Width ?? 0d;
            set {
                if (Self is not null) {
                    Self.Width = (float)value;
                }
            }
        }

        /// <summary>
        /// Maps Excel's XlPlacement one-to-one onto the three Placement values. Any other value
        /// read from Excel raises ArgumentOutOfRangeException.
        /// </summary>
        public virtual XlInterface.Placement Placement {
            get {
                return Self.Placement switch {
                    XlPlacement.xlMove => XlInterface.Placement.Move,
                    XlPlacement.xlFreeFloating => XlInterface.Placement.FreeFloating,
                    XlPlacement.xlMoveAndSize => XlInterface.Placement.MoveAndSize,
                    _ => throw new System.ArgumentOutOfRangeException()
                };
            }
            // The switch only picks the Excel value. The assignment comes after it, so an unknown
            // value throws before the shape is touched.
            set {
                XlPlacement placement;
                switch (value) {
                    case XlInterface.Placement.Move:
                        placement = XlPlacement.xlMove;
                        break;
                    case XlInterface.Placement.FreeFloating:
                        placement = XlPlacement.xlFreeFloating;
                        break;
                    case XlInterface.Placement.MoveAndSize:
                        placement = XlPlacement.xlMoveAndSize;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(value), value, "Unknown XlPlacement");
                }
                Self.Placement = placement;
            }
        }

        public virtual System.Drawing.Color BackgroundColor {
            // Converts through OLE colour integers. Opaque colours round-trip, but the alpha
            // channel of the Color is not kept.
            get => ColorTranslator.FromOle(Self.Fill.BackColor.RGB);
            set => Self.Fill.BackColor.RGB = ColorTranslator.ToOle(value);
        }
    }
}
