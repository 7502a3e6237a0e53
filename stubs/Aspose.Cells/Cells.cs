// Stands in for Aspose.Cells.Cells: the cell grid of a worksheet (0-based rows and columns over ClosedXML's
// 1-based ones): rows and columns inserted and deleted with their references shifted, grouping, sizes, merged
// areas, find, ranges.
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ClosedXML.Excel;

    public class Cells : IEnumerable<Cell>
    {
        private readonly Worksheet sheet;

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private IXLWorksheet X => sheet.X;

        public Cell this[int row, int column] => new Cell(sheet, row, column);

        public Cell this[string cellName]
        {
            get
            {
                var address = X.Cell(cellName).Address;
                return new Cell(sheet, address.RowNumber - 1, address.ColumnNumber - 1);
            }
        }

        public RowCollection Rows => new RowCollection(sheet);

        public int MaxRow => (X.LastRowUsed(XLCellsUsedOptions.All)?.RowNumber() ?? 0) - 1;

        public int MaxColumn => (X.LastColumnUsed(XLCellsUsedOptions.All)?.ColumnNumber() ?? 0) - 1;

        public int MaxDataRow => (X.LastRowUsed(XLCellsUsedOptions.Contents)?.RowNumber() ?? 0) - 1;

        public int MaxDataColumn => (X.LastColumnUsed(XLCellsUsedOptions.Contents)?.ColumnNumber() ?? 0) - 1;

        public Cell LastCell => MaxRow < 0 ? null : this[MaxRow, MaxColumn];

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(sheet, firstRow, firstColumn, totalRows, totalColumns);
        }

        public Range CreateRange(string address)
        {
            IXLRangeAddress area;
            try
            {
                area = X.Range(address.Contains("!") ? address.Substring(address.LastIndexOf('!') + 1) : address).RangeAddress;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                throw new CellsException("Invalid range address: " + address, ex);
            }

            return new Range(sheet, area.FirstAddress.RowNumber - 1, area.FirstAddress.ColumnNumber - 1,
                area.RowSpan, area.ColumnSpan);
        }

        /// <summary>
        /// updateReference is not read by this or the other insert and delete methods here:
        /// ClosedXML always shifts the references, unlike Aspose.Cells, which leaves them as they
        /// are when it is false.
        /// </summary>
        public void InsertRows(int rowIndex, int totalRows, bool updateReference)
        {
            Shifting(() => X.Row(rowIndex + 1).InsertRowsAbove(totalRows));
        }

        public void InsertColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            Shifting(() => X.Column(columnIndex + 1).InsertColumnsBefore(totalColumns));
        }

        public void DeleteRows(int rowIndex, int totalRows, bool updateReference)
        {
            Shifting(() => X.Rows(rowIndex + 1, rowIndex + totalRows).Delete());
        }

        public void DeleteColumn(int columnIndex, bool updateReference)
        {
            DeleteColumns(columnIndex, 1, updateReference);
        }

        public void DeleteColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            Shifting(() => X.Columns(columnIndex + 1, columnIndex + totalColumns).Delete());
        }

        public void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, ShiftType shiftType)
        {
            Shifting(() => X.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1).Delete(
                shiftType == ShiftType.Left ? XLShiftDeletedCells.ShiftCellsLeft : XLShiftDeletedCells.ShiftCellsUp));
        }

        /// <summary>
        /// Shifts cells. ClosedXML rewrites every defined name from its ranges when cells shift (a constant or a
        /// formula name is lost or fails), so names that are not plain references are set aside and put back as they were.
        /// </summary>
        private void Shifting(Action shift)
        {
            var names = sheet.Workbook.Worksheets.Names;
            var aside = names.Where(n => !References.IsPlainReference(n.X.RefersTo))
                .Select(n => (text: n.FullText, refersTo: n.X.RefersTo, visible: n.X.Visible)).ToList();
            aside.ForEach(n => names.Remove(n.text));
            try
            {
                shift();
            }
            finally
            {
                foreach (var n in aside)
                {
                    var name = names[names.Add(n.text)];
                    name.X.RefersTo = n.refersTo;
                    name.X.Visible = n.visible;
                }
            }
        }

        public void ClearContents(int startRow, int startColumn, int endRow, int endColumn)
        {
            X.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1).Clear(XLClearOptions.Contents);
        }

        /// <summary>Inserts the cut cells at the destination, shifting the cells there, and empties the source.</summary>
        public void InsertCutCells(Range cutRange, int row, int column, ShiftType shiftType)
        {
            var target = X.Range(row + 1, column + 1, row + cutRange.RowCount, column + cutRange.ColumnCount);
            Shifting(() =>
            {
                if (shiftType == ShiftType.Down) target.InsertRowsAbove(cutRange.RowCount);
                else target.InsertColumnsBefore(cutRange.ColumnCount);
            });

            var source = cutRange.X;
            source.CopyTo(X.Cell(row + 1, column + 1));
            source.Clear();
        }

        public void MoveRange(CellArea sourceArea, int destRow, int destColumn)
        {
            var source = X.Range(sourceArea.StartRow + 1, sourceArea.StartColumn + 1, sourceArea.EndRow + 1, sourceArea.EndColumn + 1);
            source.CopyTo(X.Cell(destRow + 1, destColumn + 1));
            source.Clear();
        }

        public Cell Find(object what, Cell previousCell, FindOptions findOptions)
        {
            var options = findOptions ?? new FindOptions();
            var key = what?.ToString() ?? string.Empty;
            var comparison = options.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var found = X.CellsUsed(XLCellsUsedOptions.Contents)
                .OrderBy(c => c.Address.RowNumber).ThenBy(c => c.Address.ColumnNumber)
                .Where(c => previousCell == null || c.Address.RowNumber - 1 > previousCell.Row ||
                            (c.Address.RowNumber - 1 == previousCell.Row && c.Address.ColumnNumber - 1 > previousCell.Column))
                .FirstOrDefault(c => options.Text(c).IndexOf(key, comparison) >= 0);
            return found == null ? null : new Cell(sheet, found.Address.RowNumber - 1, found.Address.ColumnNumber - 1);
        }

        public int GetLastDataRow(int column)
        {
            return (X.Column(column + 1).LastCellUsed(XLCellsUsedOptions.Contents)?.Address.RowNumber ?? 0) - 1;
        }

        public CellArea[] GetMergedAreas()
        {
            return X.MergedRanges.Select(r => CellArea.From(r.RangeAddress)).ToArray();
        }

        public void GroupRows(int firstIndex, int lastIndex)
        {
            GroupRows(firstIndex, lastIndex, false);
        }

        public void GroupRows(int firstIndex, int lastIndex, bool isHidden)
        {
            X.Rows(firstIndex + 1, lastIndex + 1).Group(isHidden);
        }

        public void GroupColumns(int firstIndex, int lastIndex)
        {
            X.Columns(firstIndex + 1, lastIndex + 1).Group();
        }

        public void UngroupRows(int firstIndex, int lastIndex)
        {
            UngroupRows(firstIndex, lastIndex, false);
        }

        public void UngroupRows(int firstIndex, int lastIndex, bool isAll)
        {
            X.Rows(firstIndex + 1, lastIndex + 1).Ungroup(isAll);
        }

        public void UngroupColumns(int firstIndex, int lastIndex)
        {
            X.Columns(firstIndex + 1, lastIndex + 1).Ungroup();
        }

        public int GetGroupedRowOutlineLevel(int rowIndex) => X.Row(rowIndex + 1).OutlineLevel;

        public int GetGroupedColumnOutlineLevel(int columnIndex) => X.Column(columnIndex + 1).OutlineLevel;

        /// <summary>Hides the group (rows when isVertical) holding the index.</summary>
        public void HideGroupDetail(bool isVertical, int index)
        {
            foreach (var i in GroupAround(isVertical, index))
            {
                if (isVertical) X.Row(i).Hide(); else X.Column(i).Hide();
            }
        }

        public void ShowGroupDetail(bool isVertical, int index)
        {
            foreach (var i in GroupAround(isVertical, index))
            {
                if (isVertical) X.Row(i).Unhide(); else X.Column(i).Unhide();
            }
        }

        private IEnumerable<int> GroupAround(bool rows, int index)
        {
            Func<int, int> level = i => rows ? X.Row(i).OutlineLevel : X.Column(i).OutlineLevel;
            var at = index + 1;
            var own = level(at);
            if (own == 0)
            {
                yield break;
            }
            var first = at;
            while (first > 1 && level(first - 1) >= own) first--;
            var last = at;
            var max = rows ? XLHelper.MaxRowNumber : XLHelper.MaxColumnNumber;
            while (last < max && level(last + 1) >= own) last++;
            for (var i = first; i <= last; i++) yield return i;
        }

        public double GetRowHeight(int row) => X.Row(row + 1).IsHidden ? 0 : X.Row(row + 1).Height;

        public void SetRowHeight(int row, double height) => X.Row(row + 1).Height = height;

        public double GetColumnWidth(int column) => X.Column(column + 1).IsHidden ? 0 : X.Column(column + 1).Width;

        public void SetColumnWidth(int column, double width) => X.Column(column + 1).Width = width;

        public int GetRowHeightPixel(int row) => (int)Math.Round(GetRowHeight(row) * 96 / 72);

        public int GetViewColumnWidthPixel(int column)
        {
            var width = GetColumnWidth(column);
            // The maximum digit width is fixed at 7 pixels whatever the workbook's standard font,
            // which Aspose.Cells measures instead.
            return width <= 0 ? 0 : (int)Math.Truncate((256 * width + Math.Truncate(128 / 7.0)) / 256 * 7);
        }

        public IEnumerator<Cell> GetEnumerator() =>
            X.CellsUsed(XLCellsUsedOptions.Contents)
                .Select(c => new Cell(sheet, c.Address.RowNumber - 1, c.Address.ColumnNumber - 1))
                .ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stands in for Aspose.Cells.RowCollection.</summary>
    public class RowCollection
    {
        private readonly Worksheet sheet;

        internal RowCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public int Count => sheet.X.RowsUsed(XLCellsUsedOptions.All).Count();

        public Row this[int index] => new Row(sheet, index);
    }

    /// <summary>Stands in for Aspose.Cells.Row.</summary>
    public class Row
    {
        private readonly Worksheet sheet;
        private readonly int index;

        internal Row(Worksheet sheet, int index)
        {
            this.sheet = sheet;
            this.index = index;
        }

        public Cell LastDataCell
        {
            get
            {
                var last = sheet.X.Row(index + 1).LastCellUsed(XLCellsUsedOptions.Contents);
                return last == null ? null : new Cell(sheet, index, last.Address.ColumnNumber - 1);
            }
        }

        public byte GroupLevel => (byte)sheet.X.Row(index + 1).OutlineLevel;

        public bool IsHidden
        {
            get => sheet.X.Row(index + 1).IsHidden;
            set
            {
                if (value) sheet.X.Row(index + 1).Hide(); else sheet.X.Row(index + 1).Unhide();
            }
        }
    }
}
