// Stands in for Excel itself (Microsoft.Office.Interop.Excel.ApplicationClass): opens and tracks workbooks from
// .xlsx files, keeps the active workbook, sheet and selection, and raises the application events (when
// EnableEvents is on). No calculation engine, no rendering. A host creates it with `new ApplicationClass()`,
// opens files with `Workbooks.Open(path)`, and plays a user's right-click with RightClick(range).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : Application, Workbooks
    {
        private static int _instances;
        private readonly List<WorkbookClass> _books = new List<WorkbookClass>();
        private WorkbookClass _active;

        public ApplicationClass()
        {
            // A counter value per instance, not the handle of a real window as in Excel.
            Hwnd = 0x10000 + Interlocked.Increment(ref _instances);
        }

        public Application Application => this;
        public Workbooks Workbooks => this;
        public Workbook ActiveWorkbook => _active;
        public dynamic ActiveSheet => _active?.ActiveSheetObject;
        public Window ActiveWindow => _active?.Window;

        public Range ActiveCell => Selection is RangeClass range ? new RangeClass(range.Sheet, range.Row, range.Column, range.Row, range.Column) : null;

        /// <summary>The selected range of the active sheet (A1 until something is selected).</summary>
        public dynamic Selection => _active?.ActiveSheetObject is { } sheet ? sheet.Selection ?? sheet.Range["A1"] : null;

        public Windows Windows => new WindowsClass(_books.Select(b => (Window)b.Window).ToList());
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool Iteration { get; set; }
        public bool Visible { get; set; } = true;
        public bool Ready => true;
        public dynamic CutCopyMode { get; set; } = false;

        /// <summary>The status bar text, or false when Excel shows its own.</summary>
        public dynamic StatusBar { get; set; } = false;

        public int Hwnd { get; }
        /// <summary>
        /// Fixed here, while Excel reports its installed version.
        /// </summary>
        public string Version => "16.0";
        public Core.CommandBars CommandBars { get; } = new Core.CommandBarsClass();
        public Core.COMAddIns COMAddIns { get; } = new Core.COMAddInsClass();
        public ProtectedViewWindowsClass ProtectedViewWindows => new ProtectedViewWindowsClass(this);

        /// <summary>True once Quit was called: a host then ends.</summary>
        public bool HasQuit { get; private set; }

        public double CentimetersToPoints(double Centimeters) => Centimeters * 72d / 2.54d;
        public double InchesToPoints(double Inches) => Inches * 72d;

        /// <summary>
        /// Only three ranges are taken here, while Excel's Union accepts up to thirty.
        /// </summary>
        public Range Union(Range Arg1, Range Arg2, object Arg3 = null)
        {
            var ranges = new[] { Arg1, Arg2, Arg3 as Range }.OfType<RangeClass>().ToList();
            if (ranges.Select(r => r.Sheet).Distinct().Count() > 1)
            {
                throw A1.Error("Union of ranges on different sheets.");
            }
            return RangeClass.Union(ranges);
        }

        /// <summary>The common cells of two single-area ranges, or null (as Excel) when they do not meet.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null)
        {
            var (a, b) = ((RangeClass)Arg1, (RangeClass)Arg2);
            if (a.Sheet != b.Sheet || a.AreaList.Count > 1 || b.AreaList.Count > 1 || Arg3 != null)
            {
                return a.Sheet != b.Sheet ? throw A1.Error("Intersect of ranges on different sheets.") : throw A1.Unsupported("Intersect of several areas");
            }
            var (x, y) = (a.AreaList[0], b.AreaList[0]);
            int r1 = Math.Max(x.r1, y.r1), c1 = Math.Max(x.c1, y.c1), r2 = Math.Min(x.r2, y.r2), c2 = Math.Min(x.c2, y.c2);
            return r1 > r2 || c1 > c2 ? null : new RangeClass(a.Sheet, r1, c1, r2, c2);
        }

        public void Calculate() => throw A1.Unsupported("Application.Calculate");
        public void CalculateFull() => throw A1.Unsupported("Application.CalculateFull");
        public void CalculateFullRebuild() => throw A1.Unsupported("Application.CalculateFullRebuild");
        public bool CheckSpelling(string Word, object CustomDictionary = null, object IgnoreUppercase = null) => throw A1.Unsupported("Application.CheckSpelling");

        /// <summary>
        /// Scroll is ignored. A missing Reference throws here, while Excel goes back to the range
        /// last selected with Goto.
        /// </summary>
        public void Goto(object Reference = null, object Scroll = null)
        {
            var range = Reference as RangeClass ?? (Reference is string text ? (_active?.ActiveSheetObject?.Resolve(text)) : null)
                ?? throw A1.Error("Goto: no such reference.");
            range.Select();
        }

        public dynamic Run(object Macro = null, object Arg1 = null) => throw A1.Unsupported("Application.Run (VBA)");

        /// <summary>Closes every workbook without saving (DisplayAlerts off: no prompt) and ends the application.</summary>
        public void Quit()
        {
            foreach (var book in _books.ToList())
            {
                book.Close(false);
            }
            HasQuit = true;
        }

        /// <summary>A user's right-click on target: raises SheetBeforeRightClick; true if a handler cancelled Excel's menu.</summary>
        public bool RightClick(Range target)
        {
            var cancel = false;
            if (EnableEvents) SheetBeforeRightClick?.Invoke(target.Worksheet, target, ref cancel);
            return cancel;
        }

        // Workbooks
        int Workbooks.Count => _books.Count;

        Workbook Workbooks.this[object Index] =>
            (Index is int i ? _books.ElementAtOrDefault(i - 1) : _books.FirstOrDefault(b => string.Equals(b.Name, Index?.ToString(), StringComparison.OrdinalIgnoreCase)))
            ?? throw A1.Error("No workbook " + Index);

        /// <summary>A new workbook "BookN" with one sheet; raises NewWorkbook and activates it.</summary>
        public Workbook Add(object Template = null)
        {
            var book = NewBook();
            book.AddSheet("Sheet1");
            ActivateWorkbook(book);
            return book;
        }

        /// <summary>A new workbook "BookN" without sheets yet; raises NewWorkbook.</summary>
        internal WorkbookClass NewBook()
        {
            var number = 1;
            while (_books.Any(b => b.Name == "Book" + number)) number++;
            var book = new WorkbookClass(this, "Book" + number);
            _books.Add(book);
            if (EnableEvents) NewWorkbook?.Invoke(book);
            return book;
        }

        /// <summary>Opens an .xlsx/.xlsm file (or returns it when open already); raises WorkbookOpen and activates it.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            var path = Path.GetFullPath(Filename);
            var book = _books.FirstOrDefault(b => string.Equals(b.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (book == null)
            {
                if (!File.Exists(path))
                {
                    throw A1.Error("Cannot find the file " + path);
                }
                book = new WorkbookClass(this, path) { ReadOnly = ReadOnly is true };
                XlsxFile.Load(book, path);
                _books.Add(book);
                if (EnableEvents) WorkbookOpen?.Invoke(book);
            }
            ActivateWorkbook(book);
            return book;
        }

        IEnumerator IEnumerable.GetEnumerator() => _books.ToList().GetEnumerator();

        internal void ActivateWorkbook(WorkbookClass book)
        {
            if (_active == book)
            {
                return;
            }
            var previous = _active;
            _active = book;
            if (!EnableEvents) return;
            if (previous != null) WorkbookDeactivate?.Invoke(previous);
            WorkbookActivate?.Invoke(book);
        }

        internal void RemoveWorkbook(WorkbookClass book)
        {
            _books.Remove(book);
            if (_active == book)
            {
                _active = null;
                if (_books.Count > 0) ActivateWorkbook(_books[_books.Count - 1]);
            }
        }

        internal bool OnWorkbookBeforeClose(WorkbookClass book)
        {
            var cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(book, ref cancel);
            return !cancel;
        }

        internal bool OnWorkbookBeforeSave(WorkbookClass book, bool saveAsUi)
        {
            var cancel = false;
            if (EnableEvents) WorkbookBeforeSave?.Invoke(book, saveAsUi, ref cancel);
            return !cancel;
        }

        internal void OnWorkbookAfterSave(WorkbookClass book, bool success)
        {
            if (EnableEvents) WorkbookAfterSave?.Invoke(book, success);
        }

        internal void OnSheetChange(WorksheetClass sheet, Range target)
        {
            if (EnableEvents) SheetChange?.Invoke(sheet, target);
        }

        internal void OnSheetSelectionChange(WorksheetClass sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }

        internal void OnSheetActivate(WorksheetClass sheet)
        {
            if (EnableEvents) SheetActivate?.Invoke(sheet);
        }

        internal void OnSheetBeforeDelete(WorksheetClass sheet)
        {
            if (EnableEvents) SheetBeforeDelete?.Invoke(sheet);
        }

        internal void OnProtectedViewWindow(ProtectedViewWindow window, bool activate)
        {
            if (!EnableEvents) return;
            if (activate) ProtectedViewWindowActivate?.Invoke(window);
            else ProtectedViewWindowDeactivate?.Invoke(window);
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;

        public event AppEvents_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        public event AppEvents_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;

        /// <summary>Never raised: the stand-in has no calculation.</summary>
        public event AppEvents_AfterCalculateEventHandler AfterCalculate;
    }
}
