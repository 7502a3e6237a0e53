// Part of the Excel stand-in: Microsoft.Office.Interop.Excel.Range over the cells a WorksheetClass keeps.
// Values, formulas (as text, calculated by Calculate through ClosedXML), formats, comments, names, find and addressing
// are real; what needs Excel's calculation engine, the clipboard or rendering raises NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class RangeClass : Range
    {
        private enum Kind { Cells, Rows, Columns }

        private readonly Kind _kind;

        public RangeClass(WorksheetClass sheet, int row1, int column1, int row2, int column2)
            : this(sheet, new List<(int, int, int, int)> { (Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2)) }, Kind.Cells)
        {
        }

        private RangeClass(WorksheetClass sheet, List<(int r1, int c1, int r2, int c2)> areas, Kind kind)
        {
            Sheet = sheet;
            AreaList = areas;
            _kind = kind;
        }

        public WorksheetClass Sheet { get; }

        internal List<(int r1, int c1, int r2, int c2)> AreaList { get; }

        private (int r1, int c1, int r2, int c2) A => AreaList[0];

        internal static RangeClass Union(IEnumerable<RangeClass> ranges)
        {
            var list = ranges.ToList();
            return new RangeClass(list[0].Sheet, list.SelectMany(r => r.AreaList).ToList(), Kind.Cells);
        }

        internal IEnumerable<(int row, int column)> Addresses() =>
            AreaList.SelectMany(a => Enumerable.Range(a.r1, a.r2 - a.r1 + 1)
                .SelectMany(r => Enumerable.Range(a.c1, a.c2 - a.c1 + 1).Select(c => (r, c))));

        /// <summary>The cells holding something, without walking an entire row or column.</summary>
        internal IEnumerable<(int row, int column)> UsedAddresses()
        {
            lock (Sheet.CellMap)
            {
                return Sheet.CellMap.Keys.Where(k => AreaList.Any(a => k.row >= a.r1 && k.row <= a.r2 && k.column >= a.c1 && k.column <= a.c2))
                    .OrderBy(k => k.row).ThenBy(k => k.column).ToList();
            }
        }

        private RangeClass Cell(int row, int column) => new RangeClass(Sheet, row, column, row, column);

        private bool IsSingle => AreaList.Count == 1 && A.r1 == A.r2 && A.c1 == A.c2;

        private object PerCell(Func<CellData, object> get)
        {
            if (IsSingle)
            {
                var cell = Sheet.Get(A.r1, A.c1);
                return get(cell ?? new CellData());
            }
            var values = Array.CreateInstance(typeof(object), new[] { A.r2 - A.r1 + 1, A.c2 - A.c1 + 1 }, new[] { 1, 1 });
            for (var r = A.r1; r <= A.r2; r++)
                for (var c = A.c1; c <= A.c2; c++)
                    values.SetValue(get(Sheet.Get(r, c) ?? new CellData()), r - A.r1 + 1, c - A.c1 + 1);
            return values;
        }

        private void SetPerCell(object value, Action<CellData, object> set)
        {
            foreach (var (row, column) in Addresses())
            {
                var item = value is Array array && array.Rank == 2
                    ? array.GetValue(array.GetLowerBound(0) + row - A.r1, array.GetLowerBound(1) + column - A.c1)
                    : value;
                set(Sheet.GetOrAdd(row, column), item);
            }
            Sheet.RaiseChange(this);
        }

        private object Uniform(Func<CellData, object> get)
        {
            var values = Addresses().Take(100000).Select(a => get(Sheet.Get(a.row, a.column) ?? new CellData())).Distinct().Take(2).ToList();
            return values.Count == 1 ? values[0] : null;
        }

        private static object Stored(object value) => value switch
        {
            null => null,
            string s when s.Length == 0 => null,
            int or long or short or float or decimal or byte => Convert.ToDouble(value),
            _ => value
        };

        public Application Application => Sheet.Application;
        public dynamic Parent => Sheet;
        public Worksheet Worksheet => Sheet;
        public int Row => A.r1;
        public int Column => A.c1;

        public int Count => _kind switch
        {
            Kind.Rows => AreaList.Sum(a => a.r2 - a.r1 + 1),
            Kind.Columns => AreaList.Sum(a => a.c2 - a.c1 + 1),
            _ => AreaList.Sum(a => (a.r2 - a.r1 + 1) * (a.c2 - a.c1 + 1))
        };

        public Range Cells => new RangeClass(Sheet, AreaList, Kind.Cells);
        public Range Rows => new RangeClass(Sheet, AreaList, Kind.Rows);
        public Range Columns => new RangeClass(Sheet, AreaList, Kind.Columns);
        public Range EntireRow => new RangeClass(Sheet, AreaList.Select(a => (a.r1, 1, a.r2, A1.MaxColumn)).ToList(), Kind.Rows);
        public Range EntireColumn => new RangeClass(Sheet, AreaList.Select(a => (1, a.c1, A1.MaxRow, a.c2)).ToList(), Kind.Columns);
        public Range MergeArea => this;
        public Range Next => Cell(A.r1, Math.Min(A.c1 + 1, A1.MaxColumn));
        public Range Previous => Cell(A.r1, Math.Max(A.c1 - 1, 1));
        public Range Precedents => throw A1.Unsupported("Range.Precedents");
        public Range DirectPrecedents => throw A1.Unsupported("Range.DirectPrecedents");
        public Range Dependents => throw A1.Unsupported("Range.Dependents");
        public Range DirectDependents => throw A1.Unsupported("Range.DirectDependents");
        public Areas Areas => new AreasClass(this);

        /// <summary>Item(row, column) relative to the range's top-left cell; Item(n) counts cells (or rows/columns) row by row.</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                var index = Convert.ToInt32(RowIndex);
                if (!Indexed<object>.IsMissing(ColumnIndex))
                {
                    return Cell(A.r1 + index - 1, A.c1 + Convert.ToInt32(ColumnIndex) - 1);
                }
                switch (_kind)
                {
                    case Kind.Rows:
                        return new RangeClass(Sheet, A.r1 + index - 1, A.c1, A.r1 + index - 1, A.c2);
                    case Kind.Columns:
                        return new RangeClass(Sheet, A.r1, A.c1 + index - 1, A.r2, A.c1 + index - 1);
                    default:
                        var width = A.c2 - A.c1 + 1;
                        return Cell(A.r1 + (index - 1) / width, A.c1 + (index - 1) % width);
                }
            }
        }

        /// <summary>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External]: "$A$1:$B$2", with "[Book]Sheet!" when External.</summary>
        public Indexed<string> Address => new Indexed<string>(a =>
        {
            var rowAbsolute = Indexed<object>.IsMissing(a[0]) || Convert.ToBoolean(a[0]);
            var columnAbsolute = Indexed<object>.IsMissing(a[1]) || Convert.ToBoolean(a[1]);
            if (!Indexed<object>.IsMissing(a[2]) && (XlReferenceStyle)Convert.ToInt32(a[2]) == XlReferenceStyle.xlR1C1)
            {
                throw A1.Unsupported("Range.Address in R1C1 style");
            }
            var external = !Indexed<object>.IsMissing(a[3]) && Convert.ToBoolean(a[3]);
            var text = string.Join(",", AreaList.Select(r => AreaAddress(r, rowAbsolute, columnAbsolute)));
            return external ? A1.QuoteSheet("[" + Sheet.Book.Name + "]" + Sheet.Name) + "!" + text : text;
        });

        private static string AreaAddress((int r1, int c1, int r2, int c2) a, bool rowAbsolute, bool columnAbsolute)
        {
            if (a.c1 == 1 && a.c2 == A1.MaxColumn)
                return (rowAbsolute ? "$" : "") + a.r1 + ":" + (rowAbsolute ? "$" : "") + a.r2;
            if (a.r1 == 1 && a.r2 == A1.MaxRow)
                return (columnAbsolute ? "$" : "") + A1.Column(a.c1) + ":" + (columnAbsolute ? "$" : "") + A1.Column(a.c2);
            var first = A1.Cell(a.r1, a.c1, rowAbsolute, columnAbsolute);
            return a.r1 == a.r2 && a.c1 == a.c2 ? first : first + ":" + A1.Cell(a.r2, a.c2, rowAbsolute, columnAbsolute);
        }

        public Indexed<Range> Offset => new Indexed<Range>(a =>
        {
            var rows = Indexed<object>.IsMissing(a[0]) ? 0 : Convert.ToInt32(a[0]);
            var columns = Indexed<object>.IsMissing(a[1]) ? 0 : Convert.ToInt32(a[1]);
            if (A.r1 + rows < 1 || A.c1 + columns < 1 || A.r2 + rows > A1.MaxRow || A.c2 + columns > A1.MaxColumn)
                throw A1.Error("Offset outside the worksheet.");
            return new RangeClass(Sheet, A.r1 + rows, A.c1 + columns, A.r2 + rows, A.c2 + columns);
        });

        public Indexed<Range> Resize => new Indexed<Range>(a =>
        {
            var rows = Indexed<object>.IsMissing(a[0]) ? A.r2 - A.r1 + 1 : Convert.ToInt32(a[0]);
            var columns = Indexed<object>.IsMissing(a[1]) ? A.c2 - A.c1 + 1 : Convert.ToInt32(a[1]);
            if (rows < 1 || columns < 1 || A.r1 + rows - 1 > A1.MaxRow || A.c1 + columns - 1 > A1.MaxColumn)
                throw A1.Error("Resize outside the worksheet.");
            return new RangeClass(Sheet, A.r1, A.c1, A.r1 + rows - 1, A.c1 + columns - 1);
        });

        /// <summary>End[direction]: the cell Ctrl+arrow reaches from the range's first cell.</summary>
        public Indexed<Range> End => new Indexed<Range>(a =>
        {
            var direction = (XlDirection)Convert.ToInt32(a[0]);
            var (dr, dc) = direction switch
            {
                XlDirection.xlUp => (-1, 0),
                XlDirection.xlDown => (1, 0),
                XlDirection.xlToLeft => (0, -1),
                _ => (0, 1)
            };
            int r = A.r1, c = A.c1;
            bool Inside(int row, int column) => row >= 1 && row <= A1.MaxRow && column >= 1 && column <= A1.MaxColumn;
            bool Filled(int row, int column) => Sheet.Get(row, column) is { IsEmpty: false };
            if (Filled(r, c) && Inside(r + dr, c + dc) && Filled(r + dr, c + dc))
            {
                while (Inside(r + dr, c + dc) && Filled(r + dr, c + dc)) (r, c) = (r + dr, c + dc);
            }
            else
            {
                // Jump over the empty cells to the next filled one, or to the edge of the sheet.
                var filled = Sheet.CellMap.Where(k => !k.Value.IsEmpty && (dr != 0 ? k.Key.column == c && (k.Key.row - r) * dr > 0 : k.Key.row == r && (k.Key.column - c) * dc > 0))
                    .Select(k => dr != 0 ? k.Key.row : k.Key.column).ToList();
                if (filled.Count > 0)
                    (r, c) = dr != 0 ? (dr > 0 ? filled.Min() : filled.Max(), c) : (r, dc > 0 ? filled.Min() : filled.Max());
                else
                    (r, c) = dr != 0 ? (dr > 0 ? A1.MaxRow : 1, c) : (r, dc > 0 ? A1.MaxColumn : 1);
            }
            return Cell(r, c);
        });

        public Indexed<Characters> Characters => throw A1.Unsupported("Range.Characters (rich text)");

        public dynamic Value
        {
            get => PerCell(c => c.Value);
            set => SetPerCell((object)value, (c, v) => { c.Value = Stored(v); c.Formula = null; });
        }

        /// <summary>Value without dates: a date comes back as its serial number.</summary>
        public dynamic Value2
        {
            get => PerCell(c => c.Value is DateTime d ? d.ToOADate() : c.Value);
            set => Value = value;
        }

        /// <summary>The formula text ("=…"), or the constant as text; setting text not starting with "=" stores a constant.</summary>
        public dynamic Formula
        {
            get => PerCell(c => c.Formula ?? Convert.ToString(c.Value is DateTime d ? d.ToOADate() : c.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "");
            set => SetPerCell((object)value, (c, v) =>
            {
                var text = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "";
                if (text.StartsWith("=") && text.Length > 1)
                {
                    // No calculation engine: the formula is kept and its value stays unknown.
                    c.Formula = text;
                    c.Value = null;
                }
                else
                {
                    c.Formula = null;
                    c.Value = double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number)
                        ? number
                        : Stored(text);
                }
            });
        }

        /// <summary>
        /// Excel gives the cell's value as displayed, through its number format and column width,
        /// and null when the cells of a range show different text; this stub converts only the
        /// top-left cell's value with the current culture and ignores NumberFormat.
        /// </summary>
        public dynamic Text => Convert.ToString(Sheet.Get(A.r1, A.c1)?.Value, System.Globalization.CultureInfo.CurrentCulture) ?? "";
        public dynamic NumberFormat { get => Uniform(c => c.NumberFormat); set => SetPerCell((object)value, (c, v) => c.NumberFormat = Convert.ToString(v)); }
        public dynamic HorizontalAlignment { get => Uniform(c => c.HorizontalAlignment); set => SetPerCell((object)value, (c, v) => c.HorizontalAlignment = Convert.ToInt32(v)); }
        public dynamic IndentLevel { get => Uniform(c => c.IndentLevel); set => SetPerCell((object)value, (c, v) => c.IndentLevel = Convert.ToInt32(v)); }

        public dynamic RowHeight
        {
            // A row with no height set counts as a fixed 15 points here, whereas Excel's default
            // row height follows the workbook's standard font.
            get => Enumerable.Range(A.r1, A.r2 - A.r1 + 1).Select(r => Sheet.RowHeights.TryGetValue(r, out var h) ? h : 15d).Distinct().Count() == 1
                ? (Sheet.RowHeights.TryGetValue(A.r1, out var height) ? height : 15d) : (object)null;
            set { for (var r = A.r1; r <= A.r2; r++) Sheet.RowHeights[r] = Convert.ToDouble(value); }
        }

        public dynamic ColumnWidth
        {
            // Only the first column is read: Excel returns null when the columns of the range
            // differ in width, while this stub returns the first column's width, or a fixed 8.43
            // when none is set.
            get => Sheet.ColumnWidths.TryGetValue(A.c1, out var width) ? width : 8.43d;
            set { for (var c = A.c1; c <= A.c2; c++) Sheet.ColumnWidths[c] = Convert.ToDouble(value); }
        }

        /// <summary>Hidden rows (of a row range) or columns (of a column range).</summary>
        public dynamic Hidden
        {
            // Excel allows Hidden only on entire rows or columns and raises an error otherwise;
            // here any range not made by Columns or EntireColumn acts on its rows, and only the
            // first area is used.
            get => _kind == Kind.Columns
                ? Enumerable.Range(A.c1, A.c2 - A.c1 + 1).All(Sheet.HiddenColumns.Contains)
                : Enumerable.Range(A.r1, A.r2 - A.r1 + 1).All(Sheet.HiddenRows.Contains);
            set
            {
                bool hide = Convert.ToBoolean(value);
                var (set, first, last) = _kind == Kind.Columns ? (Sheet.HiddenColumns, A.c1, A.c2) : (Sheet.HiddenRows, A.r1, A.r2);
                for (var i = first; i <= last; i++)
                {
                    if (hide) set.Add(i);
                    else set.Remove(i);
                }
            }
        }

        public dynamic ShowDetail { get => throw A1.Unsupported("Range.ShowDetail"); set => throw A1.Unsupported("Range.ShowDetail"); }

        public dynamic OutlineLevel
        {
            get => (_kind == Kind.Columns ? Sheet.ColumnOutline.TryGetValue(A.c1, out var l) : Sheet.RowOutline.TryGetValue(A.r1, out l)) ? l : 1;
            set
            {
                var map = _kind == Kind.Columns ? Sheet.ColumnOutline : Sheet.RowOutline;
                var (first, last) = _kind == Kind.Columns ? (A.c1, A.c2) : (A.r1, A.r2);
                for (var i = first; i <= last; i++) map[i] = Convert.ToInt32(value);
            }
        }

        /// <summary>The stand-in keeps no merged cells.</summary>
        public dynamic MergeCells { get => false; set => throw A1.Unsupported("Range.MergeCells"); }

        public dynamic HasFormula
        {
            get
            {
                var flags = Addresses().Take(100000).Select(a => Sheet.Get(a.row, a.column)?.Formula != null).Distinct().ToList();
                return flags.Count == 1 ? flags[0] : (object)null;
            }
        }

        /// <summary>
        /// Always false here, since no array formulas are kept; Excel gives true for a cell inside
        /// an array formula.
        /// </summary>
        public dynamic HasArray => false;
        /// <summary>
        /// Columns before the range are summed with an approximate width-to-points rule, and hidden
        /// columns still count at their stored width; Excel measures the drawn layout, where a
        /// hidden column takes no room.
        /// </summary>
        public dynamic Left => Enumerable.Range(1, A.c1 - 1).Sum(c => (Sheet.ColumnWidths.TryGetValue(c, out var w) ? w : 8.43d) * 5.25d + 3.75d);
        /// <summary>
        /// Hidden rows add their height here too, unlike Excel, where a hidden row takes no room.
        /// </summary>
        public dynamic Top => Enumerable.Range(1, A.r1 - 1).Sum(r => Sheet.RowHeights.TryGetValue(r, out var h) ? h : 15d);

        /// <summary>The name referring to exactly this range; setting adds a workbook name for it.</summary>
        public dynamic Name
        {
            get
            {
                var address = "=" + A1.QuoteSheet(Sheet.Name) + "!" + Address[true, true];
                return Sheet.Book.NameList.FirstOrDefault(n => string.Equals((string)n.RefersTo, address, StringComparison.OrdinalIgnoreCase))
                       ?? throw A1.Error("No name refers to this range.");
            }
            set => Sheet.Book.Names.Add(Convert.ToString(value), this);
        }

        public Comment Comment => Sheet.Get(A.r1, A.c1)?.Comment;
        public Font Font => new FontClass(this);
        public Interior Interior => new InteriorClass(this);
        public Borders Borders => new BordersClass(this);
        public FormatConditions FormatConditions => new FormatConditionsClass(this);
        public Validation Validation => new ValidationClass(this);
        public Hyperlinks Hyperlinks => new HyperlinksClass(this);
        public DisplayFormat DisplayFormat => new DisplayFormatClass(this);

        public Comment AddComment(object Text = null)
        {
            var cell = Sheet.GetOrAdd(A.r1, A.c1);
            if (cell.Comment != null)
            {
                throw A1.Error("The cell has a comment already.");
            }
            cell.Comment = new CommentClass(Application, Indexed<object>.IsMissing(Text) ? "" : Text.ToString(), () => cell.Comment = null);
            return cell.Comment;
        }

        /// <summary>
        /// Excel's Activate on a cell inside the current selection only moves the active cell and
        /// keeps the selection; here it always replaces the selection, as Select does.
        /// </summary>
        public dynamic Activate() => Select();

        public dynamic Select()
        {
            Sheet.Activate();
            Sheet.Selection = this;
            Sheet.App.OnSheetSelectionChange(Sheet, this);
            return true;
        }

        public dynamic Delete(object Shift = null) => throw A1.Unsupported("Range.Delete");
        public dynamic Insert(object Shift = null, object CopyOrigin = null) => throw A1.Unsupported("Range.Insert");
        public dynamic Cut(object Destination = null) => throw A1.Unsupported("Range.Cut");
        public dynamic Copy(object Destination = null) => throw A1.Unsupported("Range.Copy");

        public dynamic ClearContents()
        {
            SetPerCell(null, (c, v) => { c.Value = null; c.Formula = null; });
            return true;
        }

        /// <summary>Calculates the range's formulas (through ClosedXML, XlsxFile.Calculate).</summary>
        public dynamic Calculate()
        {
            XlsxFile.Calculate(Sheet, UsedAddresses().Where(a => Sheet.Get(a.row, a.column).Formula != null).ToList());
            return true;
        }
        public void Merge(object Across = null) => throw A1.Unsupported("Range.Merge");
        public void UnMerge() => throw A1.Unsupported("Range.UnMerge");
        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null) => throw A1.Unsupported("Range.Group");
        public dynamic Ungroup() => throw A1.Unsupported("Range.Ungroup");
        public dynamic FillDown() => throw A1.Unsupported("Range.FillDown");

        /// <summary>Fitting widths to the drawn text is rendering: the stand-in leaves the widths as they are.</summary>
        public dynamic AutoFit() => true;

        /// <summary>Replaces text in the constants and formulas of the range (part match, case-insensitive unless MatchCase).</summary>
        public bool Replace(object What, object Replacement, object LookAt = null, object SearchOrder = null, object MatchCase = null,
            object MatchByte = null, object SearchFormat = null, object ReplaceFormat = null)
        {
            // LookAt, SearchOrder, MatchByte and the format arguments are ignored, so xlWhole
            // still replaces parts of a cell, whereas Excel honours LookAt.
            var pattern = Regex.Escape(What.ToString());
            var options = MatchCase is true ? RegexOptions.None : RegexOptions.IgnoreCase;
            foreach (var (row, column) in UsedAddresses().ToList())
            {
                var cell = Sheet.Get(row, column);
                if (cell.Formula != null)
                    cell.Formula = Regex.Replace(cell.Formula, pattern, Replacement.ToString().Replace("$", "$$"), options);
                else if (cell.Value is string s)
                    cell.Value = Regex.Replace(s, pattern, Replacement.ToString().Replace("$", "$$"), options);
            }
            return true;
        }

        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null) => throw A1.Unsupported("Range.PasteSpecial");

        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
            object Order2 = null, object Key3 = null, object Order3 = null,
            XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null, object Orientation = null,
            object SortMethod = null, object DataOption1 = null, object DataOption2 = null, object DataOption3 = null) =>
            throw A1.Unsupported("Range.Sort");

        /// <summary>Blanks, constants, formulas, comments or the last cell; Excel's error when none is found.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            if (Type == XlCellType.xlCellTypeLastCell)
            {
                var used = Sheet.CellMap.Where(k => !k.Value.IsEmpty || k.Value.Comment != null).Select(k => k.Key).ToList();
                return used.Count == 0 ? Cell(1, 1) : Cell(used.Max(k => k.row), used.Max(k => k.column));
            }
            // by value type: the kinds of the constants' values or of the formulas' kept results
            var kinds = Indexed<object>.IsMissing(Value) ? (XlSpecialCellsValue)23 : (XlSpecialCellsValue)Convert.ToInt32(Value);
            Func<CellData, bool> match = Type switch
            {
                XlCellType.xlCellTypeConstants => c => c != null && c.Formula == null && c.Value != null && (kinds & KindOf(c.Value)) != 0,
                XlCellType.xlCellTypeFormulas => c => c?.Formula != null && (kinds & KindOf(c.Value)) != 0,
                XlCellType.xlCellTypeComments => c => c?.Comment != null,
                XlCellType.xlCellTypeBlanks => c => c == null || c.IsEmpty,
                _ => throw A1.Unsupported("Range.SpecialCells(" + Type + ")")
            };
            // Excel's SpecialCells on a single cell searches the sheet's used range, and finds
            // blanks only within the used range; this stub searches just this range, walking every
            // address for blanks up to a cap of a million cells.
            var source = Type == XlCellType.xlCellTypeBlanks ? Addresses().Take(1000000) : UsedAddresses();
            var cells = source.Where(a => match(Sheet.Get(a.row, a.column))).Select(a => Cell(a.row, a.column)).ToList();
            return cells.Count == 0 ? throw A1.Error("No cells were found.") : Union(cells);
        }

        private static XlSpecialCellsValue KindOf(object value) => value switch
        {
            null => XlSpecialCellsValue.xlNumbers,
            int code when code >= -2146826288 && code <= -2146826246 => XlSpecialCellsValue.xlErrors,
            bool _ => XlSpecialCellsValue.xlLogical,
            string _ => XlSpecialCellsValue.xlTextValues,
            _ => XlSpecialCellsValue.xlNumbers
        };

        private (string what, XlFindLookIn lookIn, bool byColumns, bool previous, bool matchCase) _find;

        /// <summary>Finds the next cell (after After, wrapping round) whose value, formula or comment contains What; "*" matches any filled cell.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // Excel saves LookIn, LookAt, SearchOrder and MatchByte application-wide, uses the
            // saved setting when one is omitted, and FindNext continues that shared search; here
            // the settings live on this RangeClass object only, LookIn defaults to xlFormulas, and
            // LookAt is ignored, so xlWhole still matches part of a cell.
            _find = (What.ToString(),
                Indexed<object>.IsMissing(LookIn) ? XlFindLookIn.xlFormulas : (XlFindLookIn)Convert.ToInt32(LookIn),
                !Indexed<object>.IsMissing(SearchOrder) && (XlSearchOrder)Convert.ToInt32(SearchOrder) == XlSearchOrder.xlByColumns,
                SearchDirection == XlSearchDirection.xlPrevious,
                MatchCase is true);
            return FindFrom(After as RangeClass);
        }

        public Range FindNext(object After = null) => FindFrom(After as RangeClass);

        private Range FindFrom(RangeClass after)
        {
            var (what, lookIn, byColumns, previous, matchCase) = _find;
            bool Matches(CellData c)
            {
                var text = lookIn switch
                {
                    XlFindLookIn.xlComments => c.Comment?.Text(),
                    XlFindLookIn.xlValues => Convert.ToString(c.Value),
                    _ => c.Formula ?? Convert.ToString(c.Value)
                };
                if (string.IsNullOrEmpty(text)) return false;
                // Only * and ? act as wildcards; Excel's tilde escape (~* or ~?) is not recognised
                // here.
                var pattern = Regex.Escape(what).Replace(@"\*", ".*").Replace(@"\?", ".");
                return Regex.IsMatch(text, pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
            var hits = UsedAddresses().Where(a => Matches(Sheet.Get(a.row, a.column)))
                .OrderBy(a => byColumns ? a.column : a.row).ThenBy(a => byColumns ? a.row : a.column).ToList();
            if (hits.Count == 0) return null;
            if (previous) hits.Reverse();
            // As Excel: the search starts after (or before) After, by default the range's top-left cell, and wraps round.
            var start = after == null ? (A.r1, A.c1) : (after.Row, after.Column);
            int Compare((int row, int column) x) => byColumns
                ? (x.column, x.row).CompareTo((start.Item2, start.Item1))
                : (x.row, x.column).CompareTo((start.Item1, start.Item2));
            var next = hits.FirstOrDefault(h => previous ? Compare(h) < 0 : Compare(h) > 0);
            var (r, c) = next == default ? hits[0] : next;
            return Cell(r, c);
        }

        public IEnumerator GetEnumerator() => _kind switch
        {
            Kind.Rows => AreaList.SelectMany(a => Enumerable.Range(a.r1, a.r2 - a.r1 + 1).Select(r => (Range)new RangeClass(Sheet, r, a.c1, r, a.c2))).GetEnumerator(),
            Kind.Columns => AreaList.SelectMany(a => Enumerable.Range(a.c1, a.c2 - a.c1 + 1).Select(c => (Range)new RangeClass(Sheet, a.r1, c, a.r2, c))).GetEnumerator(),
            _ => Addresses().Select(a => (Range)Cell(a.row, a.column)).GetEnumerator()
        };

        private class AreasClass : Areas
        {
            private readonly RangeClass _range;

            public AreasClass(RangeClass range)
            {
                _range = range;
            }

            public int Count => _range.AreaList.Count;

            public Range this[int Index] => new RangeClass(_range.Sheet, new List<(int, int, int, int)> { _range.AreaList[Index - 1] }, Kind.Cells);

            public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
