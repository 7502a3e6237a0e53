/*
 * Wraps an Excel Interop Application behind IApplication. Properties and calls are forwarded to
 * the object held in Self, and each read returns a new Window, Workbook or Range wrapper. Excel's
 * parameterless AfterCalculate event is adapted to EventHandler, with a map from each subscriber
 * to the delegate registered with Excel so that remove can detach it. The class also builds maps
 * of precedents and dependents for the formula cells of named worksheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using XlInterface;
using XlInterface.Exceptions;

namespace Interop
{
    public class Application : IApplication<Microsoft.Office.Interop.Excel.Application>
    {
        /// <summary>
        /// Keyed by the caller's delegate so remove can find the lambda that add created; the
        /// caller's delegate itself was never attached to Excel.
        /// </summary>
        private readonly Dictionary<EventHandler, AppEvents_AfterCalculateEventHandler> afterCalculateHandlers =
            new Dictionary<EventHandler, AppEvents_AfterCalculateEventHandler>();

        public Application(Microsoft.Office.Interop.Excel.Application application)
        {
            Self = application;
        }

        public Microsoft.Office.Interop.Excel.Application Self { get; }

        /// <summary>
        /// A new wrapper is made on each read, so two reads give distinct objects around the same
        /// Excel window; null comes back when Excel has no active window.
        /// </summary>
        public IWindow ActiveWindow => Self.ActiveWindow == null ? null : new Window(Self.ActiveWindow);

        public bool DisplayAlerts
        {
            get => Self.DisplayAlerts;
            set => Self.DisplayAlerts = value;
        }

        public bool EnableEvents
        {
            get => Self.EnableEvents;
            set => Self.EnableEvents = value;
        }

        public bool Interactive
        {
            get => Self.Interactive;
            set => Self.Interactive = value;
        }

        public bool Iteration
        {
            get => Self.Iteration;
            set => Self.Iteration = value;
        }

        public bool ScreenUpdating
        {
            get => Self.ScreenUpdating;
            set => Self.ScreenUpdating = value;
        }

        public IWorkbook Workbook => Self.ActiveWorkbook == null ? null : new Workbook(Self.ActiveWorkbook);

        public IEnumerable<IWindow> Windows
        {
            get
            {
                foreach (Microsoft.Office.Interop.Excel.Window window in Self.Windows)
                    yield return new Window(window);
            }
        }

        public bool Visible
        {
            get => Self.Visible;
            set => Self.Visible = value;
        }

        public bool Ready => Self.Ready;

        public event EventHandler AfterCalculate
        {
            add
            {
                AppEvents_AfterCalculateEventHandler handler = () => value(this, EventArgs.Empty);
                // A second add of the same handler replaces the stored lambda, and a later remove
                // then detaches only that latest lambda from Excel.
                afterCalculateHandlers[value] = handler;
                Self.AfterCalculate += handler;
            }
            remove
            {
                // Removing a handler that was never added, or was already removed, does nothing.
                if (afterCalculateHandlers.TryGetValue(value, out var handler))
                {
                    Self.AfterCalculate -= handler;
                    afterCalculateHandlers.Remove(value);
                }
            }
        }

        public IWorkbook AddNewWorkbook()
        {
            return new Workbook(Self.Workbooks.Add());
        }

        public void Calculate()
        {
            Self.Calculate();
        }

        public void CalculateFull()
        {
            Self.CalculateFull();
        }

        public void CalculateFullRebuild()
        {
            Self.CalculateFullRebuild();
        }

        public bool CheckSpelling(string word)
        {
            return Self.CheckSpelling(word);
        }

        public void Dispose()
        {
            // The Excel instance is the user's: it stays open.
        }

        public void FreezePanes(bool freeze)
        {
            Self.ActiveWindow.FreezePanes = freeze;
        }

        public IRange GetSelectedRange()
        {
            // Selection may be an object other than a range, such as a shape or chart, and then
            // null is returned.
            return Self.Selection is Microsoft.Office.Interop.Excel.Range range ? new Range(range) : null;
        }

        public void GoTo(IRange range, bool scroll = true)
        {
            // The cast requires this library's Range wrapper; any other IRange implementation
            // throws InvalidCastException.
            Self.Goto(((Range)range).Self, scroll);
        }

        public IApplication NewApplication()
        {
            // Starts a separate Excel instance, independent of the one this object wraps.
            return new Application(new ApplicationClass());
        }

        public IWorkbook OpenWorkbook(string path, bool readOnly, WorkbookLoadType loadType)
        {
            try
            {
                return new Workbook(Self.Workbooks.Open(path, ReadOnly: readOnly));
            }
            catch (COMException ex)
            {
                // Only COMException is turned into CantOpenWorkbookException, carrying the path in
                // its message and the original as inner exception; other exceptions pass through
                // unchanged.
                throw new CantOpenWorkbookException("Cannot open workbook at path " + path, ex);
            }
        }

        public IWorkbook OpenWorkbook(string path)
        {
            return OpenWorkbook(path, false, WorkbookLoadType.All);
        }

        public object RunVbaMacros(string commands)
        {
            return Self.Run(commands);
        }

        public void SplitColumn(int columnNumber)
        {
            Self.ActiveWindow.SplitColumn = columnNumber;
        }

        public void SplitRow(int rowNumber)
        {
            Self.ActiveWindow.SplitRow = rowNumber;
        }

        public void TurnUpdatingOff()
        {
            // Both flags always change together, and TurnUpdatingOn sets them to true instead of
            // restoring whatever values they had before.
            Self.ScreenUpdating = false;
            Self.EnableEvents = false;
        }

        public void TurnUpdatingOn()
        {
            Self.ScreenUpdating = true;
            Self.EnableEvents = true;
        }

        public bool IsCutCopyModeOn()
        {
            // Only a boxed boolean false counts as off; any other value, including a non-bool,
            // counts as on.
            return !(Self.CutCopyMode is bool mode && !mode);
        }

        public void TurnCutCopyModeOff()
        {
            Self.CutCopyMode = false;
        }

        public void Zoom(int percentage)
        {
            Self.ActiveWindow.Zoom = percentage;
        }

        public (IDictionary<string, IList<IRange>> precedents, IDictionary<string, IList<IRange>> dependents)
            GetPrecedentsAndDependentsForEachCellWithinTheSameWorksheet(List<string> worksheetNames)
        {
            var preDictionary = new Dictionary<string, IList<IRange>>();
            var depDictionary = new Dictionary<string, Dictionary<string, IRange>>();
            var workbook = Workbook;

            // Names for which CheckWorksheetExists returns false are skipped without error.
            foreach (var worksheetName in worksheetNames.Where(workbook.CheckWorksheetExists))
            {
                foreach (var cell in workbook.GetWorksheet(worksheetName).UsedRange.GetEnumerableFormulaCells())
                {
                    // Materialised once, so the same list is both stored as this cell's precedents
                    // and walked to fill the dependents map.
                    var preList = cell.DirectPrecedentsSameSheetInUsedRange.ToList();
                    // The same GetAddress arguments are used for cells and for their precedents,
                    // so the keys of the two dictionaries match each other.
                    var thisSelf = cell.GetAddress(true, true, false, true);
                    preDictionary[thisSelf] = preList;
                    foreach (var pre in preList)
                    {
                        var preSelf = pre.GetAddress(true, true, false, true);
                        if (!depDictionary.TryGetValue(preSelf, out var dependents))
                        {
                            // The inner dictionary keyed by address lists a cell only once per
                            // precedent. For example, if B1's precedent list contains A1 twice, B1
                            // still appears once under A1.
                            depDictionary[preSelf] = dependents = new Dictionary<string, IRange>();
                        }
                        if (!dependents.ContainsKey(thisSelf))
                        {
                            dependents.Add(thisSelf, cell);
                        }
                    }
                }
            }

            // The inner dictionaries become lists. Every formula cell gets a precedents key, even
            // with an empty list, while a dependents key exists only for a cell that some formula
            // references. For example, B1 = A1*2 gives precedents {B1: [A1]} and dependents {A1:
            // [B1]}.
            return (preDictionary, depDictionary.ToDictionary(x => x.Key, y => (IList<IRange>)y.Value.Values.ToList()));
        }
    }
}
