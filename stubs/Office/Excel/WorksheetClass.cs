// Part of the Excel stand-in: Microsoft.Office.Interop.Excel.Worksheet, keeping its cells in memory
// (read from and written to .xlsx by WorkbookClass).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class WorksheetClass : Worksheet
    {
        private string _name;

        public WorksheetClass(WorkbookClass book, string name)
        {
            Book = book;
            _name = name;
            CodeName = name;
            PageSetup = new PageSetupClass(book.App);
        }

        public WorkbookClass Book { get; }
        internal ApplicationClass App => Book.App;
        internal Dictionary<(int row, int column), CellData> CellMap { get; } = new Dictionary<(int, int), CellData>();
        internal Dictionary<int, double> RowHeights { get; } = new Dictionary<int, double>();
        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();
        internal HashSet<int> HiddenRows { get; } = new HashSet<int>();
        internal HashSet<int> HiddenColumns { get; } = new HashSet<int>();
        internal Dictionary<int, int> RowOutline { get; } = new Dictionary<int, int>();
        internal Dictionary<int, int> ColumnOutline { get; } = new Dictionary<int, int>();
        internal List<FormatConditionClass> Conditions { get; } = new List<FormatConditionClass>();
        internal Range Selection { get; set; }
        internal bool DisplayGridlines { get; set; } = true;

        // Excel runs calls from other threads one at a time (COM marshals them to its main thread): so does the cell store
        internal CellData Get(int row, int column)
        {
            lock (CellMap)
            {
                return CellMap.TryGetValue((row, column), out var cell) ? cell : null;
            }
        }

        internal CellData GetOrAdd(int row, int column)
        {
            lock (CellMap)
            {
                if (!CellMap.TryGetValue((row, column), out var cell))
                {
                    CellMap[(row, column)] = cell = new CellData();
                }
                return cell;
            }
        }

        internal void RaiseChange(Range target)
        {
            if (Book.SheetList.Contains(this))
            {
                Book.Saved = false;
                App.OnSheetChange(this, target);
            }
        }

        public Application Application => App;
        public dynamic Parent => Book;

        /// <summary>Renaming checks Excel's rules: unique (ignoring case), 1 to 31 characters, none of : \ / ? * [ ].</summary>
        public string Name
        {
            get => _name;
            set
            {
                // Excel also refuses a name that starts or ends with an apostrophe, and the
                // reserved name History; this stub checks only the rules below.
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0 ||
                    Book.SheetList.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw A1.Error("That name is already taken or not allowed: " + value);
                }
                _name = value;
            }
        }

        public string CodeName { get; internal set; }
        public int Index => Book.SheetList.IndexOf(this) + 1;
        /// <summary>
        /// Any value is accepted here, even one that hides the last visible sheet, which Excel
        /// refuses with an error.
        /// </summary>
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public bool ProtectContents { get; internal set; }
        public Range Cells => new RangeClass(this, 1, 1, A1.MaxRow, A1.MaxColumn);
        public Range Rows => Cells.Rows;
        public Range Columns => Cells.Columns;

        /// <summary>From A1 to the last used row and column (A1 alone on an empty sheet).</summary>
        public Range UsedRange
        {
            get
            {
                var used = CellMap.Where(k => !k.Value.IsEmpty || k.Value.Comment != null).Select(k => k.Key).ToList();
                return used.Count == 0
                    ? new RangeClass(this, 1, 1, 1, 1)
                    : new RangeClass(this, used.Min(k => k.row), used.Min(k => k.column), used.Max(k => k.row), used.Max(k => k.column));
            }
        }

        /// <summary>Without a calculation engine no circular reference is ever found.</summary>
        public Range CircularReference => null;

        /// <summary>Range[address or name] or Range[cell1, cell2]: the rectangle from cell1 to cell2.</summary>
        public Indexed<Range> Range => new Indexed<Range>(a =>
        {
            if (a[0] is RangeClass first)
            {
                var second = a[1] as RangeClass ?? first;
                return new RangeClass(this,
                    Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column),
                    Math.Max(first.AreaList[0].r2, second.AreaList[0].r2), Math.Max(first.AreaList[0].c2, second.AreaList[0].c2));
            }
            var text = a[0]?.ToString() ?? throw A1.Error("No address.");
            if (!Indexed<object>.IsMissing(a[1]))
            {
                text += ":" + a[1];
            }
            return Resolve(text) ?? throw A1.Error("Not a valid address: " + text);
        });

        /// <summary>An address ("A1", "B2:C3", "A1,C3", "Sheet!A1") or a name, as a range of this workbook.</summary>
        internal RangeClass Resolve(string text)
        {
            var (sheetName, rest) = A1.SplitSheet(text.TrimStart('='));
            var sheet = sheetName == null ? this : Book.SheetList.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));
            if (sheet == null)
            {
                return null;
            }
            var parts = rest.Split(',');
            var areas = new List<RangeClass>();
            foreach (var part in parts)
            {
                if (A1.TryParseArea(part, out var r1, out var c1, out var r2, out var c2))
                {
                    areas.Add(new RangeClass(sheet, r1, c1, r2, c2));
                }
                else
                {
                    var name = Book.FindName(part, sheet);
                    if (name?.RefersToRange is RangeClass named)
                        areas.Add(named);
                    else
                        return null;
                }
            }
            return areas.Count == 1 ? areas[0] : RangeClass.Union(areas);
        }

        public Names Names => new NamesClass(Book, this);
        public Tab Tab { get; } = new TabClass();
        public PageSetup PageSetup { get; }
        public Outline Outline { get; } = new OutlineClass();

        /// <summary>The stand-in keeps no charts: an empty collection.</summary>
        public dynamic ChartObjects(object Index = null) =>
            Indexed<object>.IsMissing(Index) ? new ChartObjectsClass() : throw A1.Error("No chart " + Index);

        public void Activate()
        {
            Book.Activate();
            if (Book.ActiveSheetObject != this)
            {
                Book.ActiveSheetObject = this;
                App.OnSheetActivate(this);
            }
        }

        /// <summary>
        /// Replace is ignored: in Excel, Replace false adds the sheet to the current selection of
        /// sheets, whereas here the sheet is only activated.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        /// <summary>Raises SheetBeforeDelete; Excel keeps at least one visible sheet, deletes none from a workbook whose
        /// structure is protected (also when a handler protects it), and activates another sheet for a deleted active one.</summary>
        public void Delete()
        {
            // Excel asks the user to confirm the deletion unless DisplayAlerts is off; this stub
            // never prompts.
            if (Book.SheetList.Count(s => s.Visible == XlSheetVisibility.xlSheetVisible && s != this) == 0)
            {
                throw A1.Error("A workbook must contain at least one visible worksheet.");
            }
            App.OnSheetBeforeDelete(this);
            if (Book.ProtectStructure)
            {
                return;
            }
            Book.NameList.RemoveAll(n => n.Scope == this);
            Book.SheetList.Remove(this);
            if (Book.ActiveSheetObject == this)
            {
                Book.ActiveSheetObject = Book.SheetList.First(s => s.Visible == XlSheetVisibility.xlSheetVisible);
                App.OnSheetActivate(Book.ActiveSheetObject);
            }
            Book.Saved = false;
        }

        /// <summary>Copies the sheet before or after a sheet (of this or another workbook), or into a new workbook, and
        /// activates the copy: cells, row/column settings, visibility, tab colour and the names that refer to it.
        /// Formulas are copied as they are (Excel would turn references to other sheets of a source workbook into links).</summary>
        public void Copy(object Before = null, object After = null)
        {
            var anchor = Before as WorksheetClass ?? After as WorksheetClass;
            var book = anchor?.Book ?? App.NewBook();
            var index = anchor == null ? 0 : book.SheetList.IndexOf(anchor) + (Before is WorksheetClass ? 0 : 1);
            var name = Name;
            for (var n = 2; book.SheetList.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
            {
                name = $"{Name} ({n})";
            }
            var copy = book.AddSheet(name, index);
            foreach (var pair in CellMap)
            {
                var cell = pair.Value.Clone();
                if (pair.Value.Comment != null)
                {
                    cell.Comment = new CommentClass(App, pair.Value.Comment.Text(), () => cell.Comment = null);
                }
                copy.CellMap[pair.Key] = cell;
            }
            foreach (var pair in RowHeights) copy.RowHeights[pair.Key] = pair.Value;
            foreach (var pair in ColumnWidths) copy.ColumnWidths[pair.Key] = pair.Value;
            foreach (var pair in RowOutline) copy.RowOutline[pair.Key] = pair.Value;
            foreach (var pair in ColumnOutline) copy.ColumnOutline[pair.Key] = pair.Value;
            copy.HiddenRows.UnionWith(HiddenRows);
            copy.HiddenColumns.UnionWith(HiddenColumns);
            copy.Visible = Visible;
            copy.Tab.Color = Tab.Color;
            copy.DisplayGridlines = DisplayGridlines;
            var reference = A1.QuoteSheet(Name) + "!";
            foreach (var sheetName in Book.NameList.Where(n => n.Scope == this || (n.Scope == null && book != Book && ((string)n.RefersTo).Contains(reference))).ToList())
            {
                var scope = sheetName.Scope == null ? null : copy;
                if (!book.NameList.Any(n => n.Scope == scope && string.Equals(n.LocalName, sheetName.LocalName, StringComparison.OrdinalIgnoreCase)))
                {
                    book.NameList.Add(new NameClass(book, scope, sheetName.LocalName)
                    {
                        RefersTo = ((string)sheetName.RefersTo).Replace(reference, A1.QuoteSheet(copy.Name) + "!"),
                        Visible = sheetName.Visible
                    });
                }
            }
            book.Saved = false;
            copy.Activate();
        }

        public void Move(object Before = null, object After = null)
        {
            var target = (Before ?? After) as WorksheetClass;
            if (target == null || target.Book != Book)
            {
                // Excel moves the sheet into a new workbook when neither Before nor After is
                // given; here that case also throws.
                throw A1.Unsupported("Worksheet.Move to another workbook");
            }
            // Excel marks the workbook as changed after a move; this stub leaves Saved as it was.
            Book.SheetList.Remove(this);
            var index = Book.SheetList.IndexOf(target) + (Indexed<object>.IsMissing(Before) ? 1 : 0);
            Book.SheetList.Insert(index, this);
        }

        public void Paste(object Destination = null, object Link = null) => throw A1.Unsupported("Worksheet.Paste");

        private class ChartObjectsClass : ChartObjects
        {
            public int Count => 0;

            public System.Collections.IEnumerator GetEnumerator() => Enumerable.Empty<ChartObject>().GetEnumerator();
        }
    }
}
