// Part of the Excel stand-in: Protected View (Microsoft.Office.Interop.Excel.ProtectedViewWindows, ProtectedViewWindow).
// Excel opens a file from an unsafe place read-only in a protected view window, outside Workbooks, and raises
// ProtectedViewWindowActivate; Edit ("Enable Editing") or Close leaves the window (ProtectedViewWindowDeactivate), and
// Edit opens the file as a workbook.
namespace Microsoft.Office.Interop.Excel
{
    public class ProtectedViewWindowsClass
    {
        private readonly ApplicationClass _app;

        public ProtectedViewWindowsClass(ApplicationClass app)
        {
            _app = app;
        }

        /// <summary>Opens the file in a protected view window, which becomes the active window.</summary>
        public ProtectedViewWindow Open(string Filename)
        {
            var window = new ProtectedViewWindowClass(_app, System.IO.Path.GetFullPath(Filename));
            _app.OnProtectedViewWindow(window, true);
            return window;
        }
    }

    public class ProtectedViewWindowClass : ProtectedViewWindow
    {
        private readonly ApplicationClass _app;
        private readonly WorkbookClass _book;

        public ProtectedViewWindowClass(ApplicationClass app, string path)
        {
            _app = app;
            _book = new WorkbookClass(app, path) { ReadOnly = true };
            XlsxFile.Load(_book, path);
        }

        public string Caption => _book.Name + "  [Protected View]";
        public Workbook Workbook => _book;

        /// <summary>Enable Editing: leaves the protected window and opens the file as a workbook.</summary>
        public Workbook Edit(object WriteResPassword = null, object UpdateLinks = null)
        {
            // WriteResPassword and UpdateLinks are ignored in this stub, unlike Excel, which
            // applies them when editing is enabled.
            _app.OnProtectedViewWindow(this, false);
            return _app.Workbooks.Open(_book.FullName);
        }

        public bool Close()
        {
            _app.OnProtectedViewWindow(this, false);
            return true;
        }
    }
}
