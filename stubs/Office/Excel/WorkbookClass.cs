// Part of the Excel stand-in: Microsoft.Office.Interop.Excel.Workbook (with its Sheets, Windows and Window),
// opened from and saved to a file through XlsxFile; raises the application's workbook events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class WorkbookClass : Workbook
    {
        private string _password;
        private bool _windows;

        public WorkbookClass(ApplicationClass app, string fullName)
        {
            App = app;
            FullName = fullName;
            Window = new WindowClass(this);
            foreach (var name in new[] { "Title", "Subject", "Author", "Keywords", "Comments", "Template", "Last Author", "Category", "Manager", "Company", "Status", "Hyperlink base" })
            {
                // Only these twelve string properties exist here. Excel's built-in set also holds
                // date and number properties such as Creation Date, Last Save Time and Number of
                // Pages.
                BuiltinProperties.Add(name, false, MsoDocProperties.msoPropertyTypeString, null);
            }
        }

        internal ApplicationClass App { get; }
        internal List<WorksheetClass> SheetList { get; } = new List<WorksheetClass>();
        internal List<NameClass> NameList { get; } = new List<NameClass>();
        internal DocumentPropertiesClass BuiltinProperties { get; } = new DocumentPropertiesClass();
        internal DocumentPropertiesClass CustomProperties { get; } = new DocumentPropertiesClass();
        internal WorksheetClass ActiveSheetObject { get; set; }
        internal WindowClass Window { get; }

        public Application Application => App;
        public dynamic Parent => App;
        public string FullName { get; private set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";
        public bool ReadOnly { get; internal set; }
        public bool Saved { get; set; } = true;
        public bool ProtectStructure => _password != null;
        public bool ProtectWindows => _password != null && _windows;

        public string Author
        {
            get => (string)BuiltinProperties["Author"].Value;
            set => BuiltinProperties["Author"].Value = value;
        }

        public Sheets Worksheets => new SheetsClass(this);
        public Sheets Sheets => new SheetsClass(this);
        public dynamic ActiveSheet => ActiveSheetObject;
        public Names Names => new NamesClass(this, null);
        public Windows Windows => new WindowsClass(new[] { Window });
        public dynamic BuiltinDocumentProperties => BuiltinProperties;
        public dynamic CustomDocumentProperties => CustomProperties;
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();

        /// <summary>The stand-in does not read links to other workbooks: it finds none (Excel's empty answer).</summary>
        public dynamic LinkSources(object Type = null) => null;

        internal NameClass FindName(string name, WorksheetClass sheet) =>
            NameList.FirstOrDefault(n => n.Scope == sheet && string.Equals(n.LocalName, name, StringComparison.OrdinalIgnoreCase))
            ?? NameList.FirstOrDefault(n => n.Scope == null && string.Equals(n.LocalName, name, StringComparison.OrdinalIgnoreCase));

        internal WorksheetClass AddSheet(string name, int index = -1)
        {
            var sheet = new WorksheetClass(this, name);
            SheetList.Insert(index < 0 ? SheetList.Count : index, sheet);
            ActiveSheetObject ??= sheet;
            return sheet;
        }

        public void Activate() => App.ActivateWorkbook(this);

        /// <summary>Raises WorkbookBeforeClose (which may cancel), saves when SaveChanges is true, and closes.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (!App.OnWorkbookBeforeClose(this))
            {
                return;
            }
            // Excel asks the user when SaveChanges is omitted and there are unsaved changes. This
            // stub closes without saving whenever SaveChanges is not true.
            if (SaveChanges is true)
            {
                if (Filename is string path) SaveAs(path);
                else Save();
            }
            App.RemoveWorkbook(this);
        }

        public void Save()
        {
            if (!System.IO.Path.IsPathRooted(FullName))
            {
                throw A1.Unsupported("Save of a new workbook without a file (Save As dialog)");
            }
            WriteFile(FullName, null, true);
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            var path = System.IO.Path.GetFullPath(Filename.ToString());
            var format = Indexed<object>.IsMissing(FileFormat) ? (XlFileFormat?)null : (XlFileFormat)Convert.ToInt32(FileFormat);
            if (WriteFile(path, format, true))
            {
                FullName = path;
                ReadOnly = false;
            }
        }

        public void SaveCopyAs(object Filename = null) => XlsxFile.Save(this, Filename.ToString(), null);

        private bool WriteFile(string path, XlFileFormat? format, bool events)
        {
            if (events && !App.OnWorkbookBeforeSave(this, path != FullName))
            {
                return false;
            }
            XlsxFile.Save(this, path, format);
            Saved = true;
            if (events) App.OnWorkbookAfterSave(this, true);
            return true;
        }

        /// <summary>Protects the structure (and the windows when Windows is true); with a password, Unprotect must be given the same one.</summary>
        public void Protect(object Password = null, object Structure = null, object Windows = null)
        {
            // Structure is ignored here, so any call turns ProtectStructure on. Excel reads the
            // Structure argument.
            _password = Password as string ?? "";
            _windows = Windows as bool? ?? false;
        }

        public void Unprotect(object Password = null)
        {
            if (!string.IsNullOrEmpty(_password) && !Equals(Password as string, _password))
            {
                throw new System.Runtime.InteropServices.COMException("The password you supplied is not correct.", -2146827284);
            }
            _password = null;
        }

        /// <summary>
        /// Excel opens another window on the workbook. This stub keeps exactly one window per
        /// workbook and throws instead.
        /// </summary>
        public Window NewWindow() => throw A1.Unsupported("Workbook.NewWindow");
    }

    public class SheetsClass : Sheets
    {
        private readonly WorkbookClass _book;
        private readonly List<WorksheetClass> _only;

        public SheetsClass(WorkbookClass book, List<WorksheetClass> only = null)
        {
            _book = book;
            _only = only;
        }

        private List<WorksheetClass> List => _only ?? _book.SheetList;

        public int Count => List.Count;

        /// <summary>By 1-based position or by name (ignoring case), or an array of these for those sheets together;
        /// Excel's error when there is no such sheet.</summary>
        public dynamic this[object Index] =>
            Index is object[] several ? new SheetsClass(_book, several.Select(s => (WorksheetClass)this[s]).ToList())
            : (Index is int i ? List.ElementAtOrDefault(i - 1)
                : List.FirstOrDefault(s => string.Equals(s.Name, Index?.ToString(), StringComparison.OrdinalIgnoreCase)))
            ?? throw A1.Error("No sheet " + Index);

        /// <summary>Adds "SheetN" before Before, after After, or before the active sheet; it becomes the active sheet.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so one worksheet is always added. Excel adds Count
            // sheets and can add a chart sheet when Type asks for one.
            var index = Before is WorksheetClass before ? _book.SheetList.IndexOf(before)
                : After is WorksheetClass after ? _book.SheetList.IndexOf(after) + 1
                : Math.Max(0, _book.SheetList.IndexOf(_book.ActiveSheetObject));
            var number = 1;
            while (_book.SheetList.Any(s => string.Equals(s.Name, "Sheet" + number, StringComparison.OrdinalIgnoreCase))) number++;
            var sheet = _book.AddSheet("Sheet" + number, index);
            _book.Saved = false;
            sheet.Activate();
            return sheet;
        }

        /// <summary>Copies every sheet, in order, before or after a sheet, or into a new workbook (see Worksheet.Copy).</summary>
        public void Copy(object Before = null, object After = null)
        {
            WorksheetClass last = null;
            foreach (var sheet in List.ToList())
            {
                if (Before is WorksheetClass before)
                {
                    sheet.Copy(before);
                    continue;
                }
                sheet.Copy(null, last ?? After as WorksheetClass);
                last = ((WorkbookClass)sheet.App.ActiveWorkbook).ActiveSheetObject;
            }
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class WindowsClass : Windows
    {
        private readonly IList<Window> _windows;

        public WindowsClass(IList<Window> windows)
        {
            _windows = windows;
        }

        public int Count => _windows.Count;

        /// <summary>
        /// Only a 1-based number is accepted here. Excel also finds a window by its caption.
        /// </summary>
        public Window this[object Index] => Index is int i && i >= 1 && i <= _windows.Count ? _windows[i - 1] : throw A1.Error("No window " + Index);

        public IEnumerator GetEnumerator() => _windows.GetEnumerator();
    }

    /// <summary>The one window of a workbook: settings kept, nothing drawn.</summary>
    public class WindowClass : Window, Panes, Pane
    {
        private readonly WorkbookClass _book;

        public WindowClass(WorkbookClass book)
        {
            _book = book;
        }

        public Application Application => _book.App;
        public dynamic ActiveSheet => _book.ActiveSheetObject;

        public bool DisplayGridlines
        {
            get => _book.ActiveSheetObject?.DisplayGridlines ?? true;
            set
            {
                if (_book.ActiveSheetObject != null) _book.ActiveSheetObject.DisplayGridlines = value;
            }
        }

        public bool DisplayVerticalScrollBar { get; set; } = true;
        public bool DisplayHorizontalScrollBar { get; set; } = true;
        public bool DisplayWorkbookTabs { get; set; } = true;
        public bool FreezePanes { get; set; }
        public int SplitColumn { get; set; }
        public int SplitRow { get; set; }
        public int WindowNumber => 1;
        public dynamic Zoom { get; set; } = 100d;
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; } = 1024;
        public double Height { get; set; } = 768;
        public Panes Panes => this;
        /// <summary>
        /// The count stays 1 here even with FreezePanes or SplitRow set. Excel then has two or four
        /// panes.
        /// </summary>
        int Panes.Count => 1;
        Pane Panes.this[int Index] => Index == 1 ? this : throw A1.Error("No pane " + Index);
        public int ScrollRow { get; set; } = 1;
        public int ScrollColumn { get; set; } = 1;

        public bool Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            _book.Close(SaveChanges, Filename, RouteWorkbook);
            return true;
        }
    }
}
