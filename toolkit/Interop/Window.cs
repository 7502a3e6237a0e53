/*
 * Adapts an Excel interop window to the program's IWindow interfaces. Read-only properties forward
 * to the wrapped window, each read of ActiveSheet or Application builds a fresh wrapper, and
 * changes go through the methods.
 */
using System;
using XlInterface;
using ms = Microsoft.Office.Interop.Excel;

namespace Interop {
    public class Window : IWindow<ms.Window>, IWindow {
        public ms.Window Self { get; }

        public Window(ms.Window window) {
            Self = window;
        }

        public IWorksheet ActiveSheet => new Worksheet(Self.ActiveSheet);

        public IApplication Application => new Application(Self.Application);

        public bool DisplayGridlines => Self.DisplayGridlines;

        public int SplitColumn => Self.SplitColumn;

        public int SplitRow => Self.SplitRow;

        public int WindowNumber => Self.WindowNumber;

        public double Zoom => Self.Zoom;

        /// <summary>
        /// Passing Type.Missing for all three arguments leaves saving, file name and routing to
        /// Excel's defaults.
        /// </summary>
        public void Close() {
            Self.Close(Type.Missing, Type.Missing, Type.Missing);
        }

        public void FreezePane(int numberOfRowsToFreeze, int numberOfColumnsToFreeze) {
            // Zero rows and zero columns return without touching the window, so an existing freeze
            // stays as it was.
            if (numberOfRowsToFreeze == 0 && numberOfColumnsToFreeze == 0) {
                return;
            }
            // The split is set before FreezePanes because Excel freezes at the current split. For
            // example, (1, 0) freezes only the top row.
            Self.SplitRow = numberOfRowsToFreeze;
            Self.SplitColumn = numberOfColumnsToFreeze;
            Self.FreezePanes = true;
        }

        public void SetDisplayGridLines(bool displayGridlines) {
            Self.DisplayGridlines = displayGridlines;
        }

        public void SetZoom(double zoomLevel) {
            Self.Zoom = zoomLevel;
        }
    }
}
