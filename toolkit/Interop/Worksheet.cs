/*
 * Wraps one Excel interop worksheet, held in Self, behind the IWorksheet abstraction, turning
 * 1-based row and column indexes into COM Range calls and wrapping the results in Range, Workbook,
 * PageSetup, Tab, Name and Chart objects. Most structural operations build a range with GetCell or
 * GetRange, which turn a COMException into an InvalidRangeException, and then act on its entire
 * rows or columns to delete, insert, group or show and hide outline detail. Zoom, pane freezing
 * and gridlines belong to the application's active window, so those members activate or select
 * this sheet first, and the gridline members switch back to the previously active sheet afterward.
 * Wrapper objects are built anew on every access, and the only state kept is Self. Several members
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using XlInterface;
using XlInterface.Exceptions;
using Application = Microsoft.Office.Interop.Excel.Application;
using Direction = XlInterface.Direction;
using FindOptions = XlInterface.FindOptions;

namespace Interop
{
    /// <summary>
    /// Implements both the generic and the non-generic IWorksheet over the same interop sheet, so
    /// either interface reaches the same Self reference.
    /// </summary>
    public class Worksheet : IWorksheet<Microsoft.Office.Interop.Excel.Worksheet>, IWorksheet
    {
        /// <summary>
        /// Stores the interop sheet without checking it, so a null argument only fails on the first
        /// member that reads Self.
        /// </summary>
        public Worksheet(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            Self = worksheet;
        }

        /// <summary>
        /// Every member reads the sheet through this virtual property, so a derived class that
        /// overrides it changes what all of them act on.
        /// </summary>
        public virtual Microsoft.Office.Interop.Excel.Worksheet Self { get; }

        /// <summary>
        /// Goes through Workbook, so each read builds a new Workbook wrapper from the sheet's
        /// parent before asking it for the application.
        /// </summary>
        public IApplication Application => Workbook.Application;

        public string CodeName => Self.CodeName;

        /// <summary>
        /// Accessing this property, VbaModule or Pictures throws NotSupportedException instead of
        /// returning an empty object.
        /// </summary>
        public IShapeCollection ShapeCollection => throw new NotSupportedException();

        public IVbaModule VbaModule => throw new NotSupportedException();

        /// <summary>
        /// Self.Parent is passed straight to the Workbook wrapper, and each call returns a new
        /// wrapper instance.
        /// </summary>
        public virtual IWorkbook Workbook => new Workbook(Self.Parent);

        public virtual string Name
        {
            get => Self.Name;
            set => Self.Name = value;
        }

        public virtual IPageSetup PageSetup => new PageSetup(Self.PageSetup);

        public IPictureCollection Pictures => throw new NotSupportedException();

        public virtual Tab Tab => new Tab(Self.Tab);

        /// <summary>
        /// Both accessors go through Tab, which builds a new Tab wrapper on each read, so the
        /// setter writes the colour through a fresh wrapper.
        /// </summary>
        public virtual Color TabColor
        {
            get => Tab.Color;
            set => Tab.Color = value;
        }

        /// <summary>
        /// Returns null instead of throwing when the COM call fails, so callers of this property
        /// have to allow for null.
        /// </summary>
        public virtual IRange UsedRange
        {
            get
            {
                try
                {
                    return new Range(Self.UsedRange);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The getter counts very hidden sheets as not visible, while the setter only writes
        /// visible or hidden, so setting false on a very hidden sheet leaves it merely hidden.
        /// </summary>
        public bool Visible
        {
            get => IsVisible();
            set => Self.Visible = value == true ?
                Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible :
                Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden;
        }

        public bool Protected => Self.ProtectContents;

        /// <summary>
        /// Zoom belongs to the active window, so both accessors activate this sheet first and leave
        /// it active afterward. The getter casts the window's zoom to int.
        /// </summary>
        public virtual int Zoom
        {
            get
            {
                Self.Activate();
                return (int)Self.Application.ActiveWindow.Zoom;
            }
            set
            {
                Self.Activate();
                Self.Application.ActiveWindow.Zoom = value;
            }
        }

        public virtual int FirstVisibleColumnFromLeft
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Activates the owning workbook before the sheet, so the sheet becomes the active one in
        /// the application and not only inside its workbook.
        /// </summary>
        public virtual void Activate()
        {
            Workbook.Activate();
            Self.Activate();
        }

        public virtual void Select()
        {
            Self.Select();
        }

        /// <summary>
        /// Collapses both the row outline and the column outline to their first level in a single
        /// call.
        /// </summary>
        public virtual void CollapseAllGroupings()
        {
            Self.Outline.ShowLevels(1, 1);
        }

        /// <summary>
        /// A non-null new name throws at once. A given before or after sheet must be an instance of
        /// this class, because its interop sheet is taken from Self. An omitted one is passed as
        /// Type.Missing, and when both are omitted Excel places the copy in a new workbook.
        /// </summary>
        public void Copy(
            IWorksheet beforeSheet = null,
            IWorksheet afterSheet = null,
            string newWorksheetName = null)
        {
            if (newWorksheetName != null)
                throw new ArgumentException("newWorksheetName is not implemented");
            Self.Copy(
                beforeSheet == null ? System.Type.Missing : (beforeSheet as Worksheet).Self,
                afterSheet == null ? System.Type.Missing : (afterSheet as Worksheet).Self);
        }

        public virtual void Delete()
        {
            Self.Delete();
        }

        /// <summary>
        /// Row 1 of the column is used only to reach the entire column, and columns to its right
        /// shift left.
        /// </summary>
        public virtual void DeleteColumn(int columnIndex)
        {
            GetCell(1, columnIndex).EntireColumn.Delete();
        }

        /// <summary>
        /// Spans columnIndex to columnIndex + columnCount - 1 on row 1, so DeleteColumns(3, 2)
        /// removes columns C and D. columnCount is expected to be at least 1.
        /// </summary>
        public virtual void DeleteColumns(int columnIndex, int columnCount)
        {
            GetRange(1, columnIndex, 1, columnIndex + columnCount - 1)
                .EntireColumn.Delete();
        }

        /// <summary>
        /// Covers the rectangle from A1 to the last cell Excel tracks for the used range, and
        /// removes every conditional format on that rectangle.
        /// </summary>
        public virtual void DeleteFormatConditions()
        {
            IRange lastCell = GetLastCell();
            int rowCount = lastCell.Row;
            int currentColumn = lastCell.Column;
            IRange usedRange =
                (Range)GetRange(1, 1, rowCount, currentColumn);
            ((Range)usedRange).Self.FormatConditions.Delete();
        }

        /// <summary>
        /// Keeps conditional formats whose Formula1 lacks the given text, matched with ordinal,
        /// case-sensitive String.Contains over the same A1-to-last-cell rectangle.
        /// </summary>
        public virtual void DeleteFormatConditions(string formula1Contains)
        {
            IRange lastCell = GetLastCell();
            int rowCount = lastCell.Row;
            int currentColumn = lastCell.Column;
            IRange usedRange =
                (Range)GetRange(1, 1, rowCount, currentColumn);
            
            Microsoft.Office.Interop.Excel.FormatConditions formatConditions =
                ((Range)usedRange).Self.FormatConditions;
            // Walks from Count down to 1 because deleting an item renumbers those after it. A
            // forward loop would skip the item that moves into the deleted slot. Items that are
            // not FormatCondition objects are left in place.
            for (int i = formatConditions.Count; i >= 1; i--)
            {
                if (formatConditions.Item(i) is Microsoft.Office.Interop.Excel.FormatCondition formatCondition &&
                    formatCondition.Formula1.Contains(formula1Contains))
                    formatCondition.Delete();
            }
        }

        public virtual void DeleteRow(int rowIndex)
        {
            GetCell(rowIndex, 1).EntireRow.Delete();
        }

        /// <summary>
        /// DeleteRows(5, 3) spans rows 5 to 7 in column 1 and deletes those whole rows, and the
        /// rows below move up.
        /// </summary>
        public virtual void DeleteRows(int rowIndex, int rowCount)
        {
            GetRange(rowIndex, 1, rowIndex + rowCount - 1, 1).EntireRow.Delete();
        }

        /// <summary>
        /// Uses the last tracked cell as the outline extent, so with the last cell at F20 it shows
        /// column detail for columns 1 to 6 and row detail for rows 1 to 20.
        /// </summary>
        public virtual void ExpandAllGroupings()
        {
            IRange lastCell = GetLastCell();
            int currentRow = lastCell.Row;
            int currentColumn = lastCell.Column;
            ShowColumnDetail(1, currentColumn);
            ShowRowDetail(1, currentRow);
        }

        /// <summary>
        /// Maps the toolkit's FindOptions onto Excel's look-in setting, and an undefined enum value
        /// throws ArgumentOutOfRangeException before any search runs.
        /// </summary>
        public IEnumerable<IRange> FindAll(string key,
            FindOptions findOptions = FindOptions.Formulas, bool isCaseSensitive = false)
        {
            Microsoft.Office.Interop.Excel.XlFindLookIn xlFindLookIn;
            switch (findOptions)
            {
                case FindOptions.Comments:
                    xlFindLookIn = Microsoft.Office.Interop.Excel.XlFindLookIn.xlComments;
                    break;
                case FindOptions.Values:
                    xlFindLookIn = Microsoft.Office.Interop.Excel.XlFindLookIn.xlValues;
                    break;
                case FindOptions.Formulas:
                    xlFindLookIn = Microsoft.Office.Interop.Excel.XlFindLookIn.xlFormulas;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(findOptions), findOptions, "Invalid find option");
            }

            // The search covers every cell on the sheet, not only the used range.
            Microsoft.Office.Interop.Excel.Range usedRange = Self.Cells;
            List<IRange> cells = new List<IRange>();

            // LookAt and SearchOrder are passed as Type.Missing, so whole-cell versus partial
            // matching is not fixed by this call, while look-in, forward direction and case
            // sensitivity are set explicitly.
            Microsoft.Office.Interop.Excel.Range currentFind =
                usedRange.Find(key,
                               Type.Missing,
                               xlFindLookIn,
                               Type.Missing,
                               Type.Missing,
                               Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext,
                               isCaseSensitive,
                               Type.Missing,
                               Type.Missing);

            Microsoft.Office.Interop.Excel.Range firstFind = currentFind;

            // FindNext wraps around to the first match, so the loop stops when the A1 address
            // repeats. With matches at B2 and D5 it adds B2, then D5, then meets B2 again and
            // stops, and a single match is added once. Each hit is re-fetched through GetCell to
            // get a wrapper.
            while (currentFind != null)
            {
                cells.Add(GetCell(currentFind.Row, currentFind.Column));
                currentFind = usedRange.FindNext(currentFind);
                //  reaches end of cells
                if (currentFind.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing] ==
                    firstFind.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
                    currentFind = null;
            }

            // For value searches, cells whose HasFormula is true are filtered out by a deferred
            // Where, so the check runs only when the result is enumerated. The other options
            // return the list as built.
            if (findOptions == FindOptions.Values)
                return cells.Where(c => !c.HasFormula);
            return cells;
        }

        /// <summary>
        /// Indexes are 1-based. A COMException becomes InvalidRangeException with the coordinates
        /// and the sheet name, and a null COM result gives null.
        /// </summary>
        public virtual IRange GetCell(int rowIndex, int columnIndex)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            try
            {
                range = Self.Cells[rowIndex, columnIndex];
            }
            catch (COMException e)
            {
                throw new InvalidRangeException(
                    $"Couldn't get range (row: {rowIndex} column: {columnIndex}) from worksheet {Name}. (COMException: {e.Message})");
            }

            if (range != null) return new Range(range);

            return null;
        }

        /// <summary>
        /// Spans the rectangle between two corner cells, so the corners may be given in either
        /// order. As in GetCell, COM failures are rethrown as InvalidRangeException.
        /// </summary>
        public virtual IRange GetRange(
            int startRowIndex,
            int startColumnIndex,
            int endRowIndex,
            int endColumnIndex)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            try
            {
                range =
                    Self.Range[Self.Cells[startRowIndex, startColumnIndex],
                        Self.Cells[endRowIndex, endColumnIndex]];
            }
            catch (COMException e)
            {
                string descriptor =
                    $"start row: {startRowIndex} start column: {startColumnIndex} end row: {endRowIndex} end column: {endColumnIndex}";
                throw new InvalidRangeException(
                    $"Couldn't get range (" + descriptor +
                    $") from worksheet {Name}. (COMException: {e.Message})");
            }

            if (range != null) return new Range(range);

            return null;
        }

        /// <summary>
        /// Unlike the index overload, an address Excel rejects returns null instead of throwing.
        /// </summary>
        public virtual IRange GetRange(string address)
        {
            try
            {
                return new Range(Self.Range[address]);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses Excel's last-cell marker for the used range, which can sit beyond the real data
        /// when empty cells carry formatting. GetLastDataCell looks only at content.
        /// </summary>
        public virtual IRange GetLastCell()
        {
            return new Range(Self.UsedRange.SpecialCells(Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeLastCell));
        }

        /// <summary>
        /// Two backward wildcard searches find the last row and the last column holding anything,
        /// then combine them. With content in A10 and F2 the result is F10, which may itself be
        /// empty.
        /// </summary>
        public IRange GetLastDataCell()
        {
            Microsoft.Office.Interop.Excel.Range usedRange = Self.Cells;
            int rowCount;
            int currentColumn;

            // On a sheet with no content Find returns null and reading Row throws. The bare catch
            // turns this, or any other failure in either search, into A1.
            try
            {
                rowCount =
                    usedRange.Find("*", Type.Missing, Type.Missing, Type.Missing,
                        Microsoft.Office.Interop.Excel.XlSearchOrder.xlByRows,
                        Microsoft.Office.Interop.Excel.XlSearchDirection.xlPrevious,
                        Type.Missing, Type.Missing, Type.Missing).Row;

                currentColumn =
                    usedRange.Find("*", Type.Missing, Type.Missing, Type.Missing,
                        Microsoft.Office.Interop.Excel.XlSearchOrder.xlByColumns,
                        Microsoft.Office.Interop.Excel.XlSearchDirection.xlPrevious,
                        Type.Missing, Type.Missing, Type.Missing).Column;
            }
            catch
            {
                return GetCell(1, 1);
            }

            return GetCell(rowCount, currentColumn);
        }

        /// <summary>
        /// Returns null when Excel reports no circular reference on this sheet.
        /// </summary>
        public virtual IRange GetCircularReferenceCell
        {
            get
            {
                Microsoft.Office.Interop.Excel.Range circRef = Self.CircularReference;
                if (circRef != null) return new Range(circRef);
                return null;
            }
        }

        /// <summary>
        /// Starts at the sheet's last column in the given row and moves left to the first non-empty
        /// cell, returning that whole column. For an empty row the move ends at column A.
        /// </summary>
        public virtual IRange GetLastColumn(int rowNumber)
        {
            return new Range(Self.Cells[rowNumber, Self.Columns.Count]
                                  .End[Microsoft.Office.Interop.Excel.XlDirection.xlToLeft])
                .EntireColumn;
        }

        /// <summary>
        /// Starts at the sheet's bottom row in the given column and moves up to the first non-empty
        /// cell, returning that whole row.
        /// </summary>
        public virtual IRange GetLastRow(int columnNumber, int edgeRowsToCheck = 0)
        {
            IRange lastRow = new Range(Self.Cells[Self.Rows.Count, columnNumber]
                                            .End[Microsoft.Office.Interop.Excel.XlDirection.xlUp])
                .EntireRow;

            // When edgeRowsToCheck is positive, column 1 of rows lastRow.Row through lastRow.Row +
            // edgeRowsToCheck is checked. Rows whose detail is not shown, false or null, are
            // expanded, the last row is measured again, and then the same rows are collapsed
            // again. A last row of 20 with 3 edge rows checks rows 20 to 23.
            if (edgeRowsToCheck > 0)
            {
                List<IRange> hiddenRows = new List<IRange>();

                foreach (IRange cell in
                    lastRow.ChangeColumns(1)
                        .ChangeRows(lastRow.Row, lastRow.Row + edgeRowsToCheck)
                        .GetCells())
                    if (cell.EntireRow.DetailShown != true)
                    {
                        hiddenRows.Add(cell);
                        cell.ShowDetail();
                    }

                lastRow =
                    new Range(Self.Cells[Self.Rows.Count, columnNumber]
                                  .End[Microsoft.Office.Interop.Excel.XlDirection.xlUp]).EntireRow;

                hiddenRows.ForEach(c => c.HideDetail());
            }

            return lastRow;
        }

        public virtual int GetLastColumnNumber(int rowNumber)
        {
            return GetLastColumn(rowNumber).Column;
        }

        public virtual int GetLastRowNumber(int columnNumber, int edgeRowsToCheck = 0)
        {
            return GetLastRow(columnNumber, edgeRowsToCheck).Row;
        }

        /// <summary>
        /// MergeCells on the used range is true or false when all cells agree and DBNull when they
        /// are mixed. A DBNull value fails the bool cast, and the catch returns true in that case,
        /// so a partly merged sheet counts as having merged cells.
        /// </summary>
        public bool HasMergedCells()
        {
            try
            {
                return (bool)Self.UsedRange.MergeCells;
            }
            catch (System.Exception e) when (e is InvalidCastException ||
                                              e is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                if (Self.UsedRange.MergeCells.GetType() == System.DBNull.Value.GetType())
                    return Self.UsedRange.MergeCells == System.DBNull.Value;
                return false;
            }
        }

        /// <summary>
        /// Visits every cell of the used range, so its cost grows with the used range's size. A
        /// merge area is recorded once by its A1 address, so a merged B2:C3 block yields one entry,
        /// not four. Entries come from GetRange(address), which gives null if Excel rejects the
        /// address.
        /// </summary>
        public IEnumerable<IRange> GetMergedCells()
        {
            List<IRange> mergedCells = new List<IRange>();
            HashSet<string> addedCells = new HashSet<string>();

            if (HasMergedCells())
            {
                foreach (Microsoft.Office.Interop.Excel.Range cell in Self.UsedRange)
                    if (cell.MergeCells)
                    {
                        Microsoft.Office.Interop.Excel.Range area = cell.MergeArea;

                        // this allows us to avoid adding the merge area multiple times
                        if (!addedCells.Contains(area.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]))
                        {
                            mergedCells.Add(GetRange(area.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]));
                            addedCells.Add(area.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]);
                        }
                    }
            }

            return mergedCells;
        }

        /// <summary>
        /// Runs as an iterator, so Names is read only when enumeration starts. The finally block
        /// disposes the COM enumerator even when the caller stops early. Each Name gets a new
        /// Workbook wrapper.
        /// </summary>
        public virtual IEnumerable<IName> GetNames()
        {
            var names = Self.Names;
            var enumerator = names.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    // enumerator.Current returns System.Object,
                    // need to cast it to Microsoft.Office.Interop.Excel.Name
                    Microsoft.Office.Interop.Excel.Name name =
                        (Microsoft.Office.Interop.Excel.Name)enumerator.Current;
                    yield return new Name(name, Workbook);
                }
            }
            finally
            {
                if (enumerator is IDisposable disposableEnumerator)
                    disposableEnumerator.Dispose();
            }
        }

        public void GroupColumn(int columnIndex)
        {
            GroupColumns(columnIndex, columnIndex);
        }

        /// <summary>
        /// Groups whole columns by reaching them through row 1. The single-column overload passes
        /// the same index as start and end.
        /// </summary>
        public void GroupColumns(int startColumnIndex, int endColumnIndex)
        {
            GetRange(1, startColumnIndex, 1, endColumnIndex).EntireColumn.Group();
        }

        public void GroupRow(int rowIndex)
        {
            GroupRows(rowIndex, rowIndex);
        }

        public void GroupRows(int startRowIndex, int endRowIndex)
        {
            // Groups whole rows by reaching them through column 1.
            GetRange(startRowIndex, 1, endRowIndex, 1).EntireRow.Group();
        }

        /// <summary>
        /// The overload with a hide flag throws NotSupportedException, while the two-argument
        /// overload groups without hiding.
        /// </summary>
        public void GroupRows(int startRowIndex, int endRowIndex, bool hide)
        {
            throw new NotSupportedException();
        }

        public void HideColumnDetail(int columnIndex)
        {
            HideColumnDetail(columnIndex, columnIndex);
        }

        public void HideColumnDetail(int startColumnIndex, int endColumnIndex)
        {
            // Hides outline detail on the row-1 span of the columns, and the row variant below
            // uses column 1 of the rows.
            GetRange(1, startColumnIndex, 1, endColumnIndex).HideDetail();
        }

        public void HideRowDetail(int rowIndex)
        {
            HideRowDetail(rowIndex, rowIndex);
        }

        public void HideRowDetail(int startRowIndex, int endRowIndex)
        {
            GetRange(startRowIndex, 1, endRowIndex, 1).HideDetail();
        }

        public void InsertColumn(int columnIndex)
        {
            InsertColumns(columnIndex, 1);
        }

        /// <summary>
        /// The span starts at newColumnNumber on row 1 and is resized to numberOfColumns columns.
        /// It is then inserted as whole columns, so existing columns from newColumnNumber onward
        /// move right.
        /// </summary>
        public void InsertColumns(int newColumnNumber, int numberOfColumns = 1)
        {
            ((Range)GetCell(1, newColumnNumber).Resize(1, numberOfColumns).EntireColumn).Self.Insert(
                Direction.right, Type.Missing);
        }

        public void InsertRow(int rowIndex)
        {
            InsertRows(rowIndex, 1);
        }

        /// <summary>
        /// Same as column insertion, but along column 1 of the rows, so existing rows from
        /// newRowNumber onward move down.
        /// </summary>
        public void InsertRows(int newRowNumber, int numberOfRows = 1)
        {
            ((Range)GetCell(newRowNumber, 1).Resize(numberOfRows, 1).EntireRow).Self.Insert(
                Direction.down, Type.Missing);
        }

        /// <summary>
        /// Hidden and very hidden both read as false, and any other visibility value, including
        /// ones not listed, reads as true.
        /// </summary>
        public virtual bool IsVisible()
        {
            switch (Self.Visible)
            {
                case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden:
                    return false;
                case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVeryHidden:
                    return false;
                case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible:
                    return true;
            }

            return true;
        }

        public bool IsColumnDetailShown(int columnIndex)
        {
            return IsColumnDetailShown(columnIndex, columnIndex);
        }

        /// <summary>
        /// True only when GetRange yields a Range whose ShowDetail is exactly true. Invalid indexes
        /// throw from GetRange instead of returning false.
        /// </summary>
        public bool IsColumnDetailShown(int startColumnIndex, int endColumnIndex)
        {
            if (GetRange(1, startColumnIndex, 1, endColumnIndex) is Range range &&
                range.Self.ShowDetail == true)
                return true;
            return false;
        }

        public bool IsColumnGrouped(int columnIndex)
        {
            return IsColumnGrouped(columnIndex, columnIndex);
        }

        /// <summary>
        /// Fails at the first column whose outline level is 0 or less. A span with start greater
        /// than end runs no iteration and returns true.
        /// </summary>
        public bool IsColumnGrouped(int startColumnIndex, int endColumnIndex)
        {
            for (int columnIndex = startColumnIndex;
                columnIndex <= endColumnIndex;
                columnIndex++)
                if (GetCell(1, columnIndex).EntireColumn.ColumnOutlineLevel <= 0)
                    return false;
            return true;
        }

        public bool IsColumnHidden(int columnIndex)
        {
            return IsColumnHidden(columnIndex, columnIndex);
        }

        /// <summary>
        /// Checks each cell in the row-1 span and returns false at the first one whose entire
        /// column is not hidden, so every column must be hidden for true.
        /// </summary>
        public bool IsColumnHidden(int startColumnIndex, int endColumnIndex)
        {
            if (!(GetRange(1, startColumnIndex, 1, endColumnIndex) is Range range)) return false;

            foreach (Microsoft.Office.Interop.Excel.Range column in range.Self)
                if (!column.EntireColumn.Hidden)
                    return false;
            return true;
        }

        public bool IsRowDetailShown(int rowIndex)
        {
            return IsRowDetailShown(rowIndex, rowIndex);
        }

        /// <summary>
        /// Same test as IsColumnDetailShown, over column 1 of the given rows.
        /// </summary>
        public bool IsRowDetailShown(int startRowIndex, int endRowIndex)
        {
            if (GetRange(startRowIndex, 1, endRowIndex, 1) is Range range &&
                range.Self.ShowDetail == true)
                return true;
            return false;
        }

        public bool IsRowGrouped(int rowIndex)
        {
            return IsRowGrouped(rowIndex, rowIndex);
        }

        /// <summary>
        /// Fails at the first row whose outline level is 0 or less, and a reversed span returns
        /// true.
        /// </summary>
        public bool IsRowGrouped(int startRowIndex, int endRowIndex)
        {
            for (int rowIndex = startRowIndex; rowIndex <= endRowIndex; rowIndex++)
                if (GetCell(rowIndex, 1).EntireRow.RowOutlineLevel <= 0)
                    return false;
            return true;
        }

        public bool IsRowHidden(int rowIndex)
        {
            return IsRowHidden(rowIndex, rowIndex);
        }

        /// <summary>
        /// Every row in the span must be hidden for true, checked through column 1.
        /// </summary>
        public bool IsRowHidden(int startRowIndex, int endRowIndex)
        {
            if (!(GetRange(startRowIndex, 1, endRowIndex, 1) is Range range)) return false;

            foreach (Microsoft.Office.Interop.Excel.Range row in range.Self)
                if (!row.EntireRow.Hidden)
                    return false;
            return true;
        }

        public void ShowColumnDetail(int columnIndex)
        {
            ShowColumnDetail(columnIndex, columnIndex);
        }

        /// <summary>
        /// Shows outline detail on row 1 of the column span, and the row overload uses column 1 of
        /// the row span.
        /// </summary>
        public void ShowColumnDetail(int startColumnIndex, int endColumnIndex)
        {
            GetRange(1, startColumnIndex, 1, endColumnIndex).ShowDetail();
        }

        public void ShowRowDetail(int rowIndex)
        {
            ShowRowDetail(rowIndex, rowIndex);
        }

        public void ShowRowDetail(int startRowIndex, int endRowIndex)
        {
            GetRange(startRowIndex, 1, endRowIndex, 1).ShowDetail();
        }

        /// <summary>
        /// Replaces only within the used range, so cells outside it are not touched.
        /// </summary>
        public void Replace(string oldText, string newText)
        {
            UsedRange.Replace(oldText, newText);
        }

        public void UngroupColumn(int columnIndex)
        {
            UngroupColumns(columnIndex, columnIndex);
        }

        public void UngroupColumns(int startColumnIndex, int endColumnIndex)
        {
            GetRange(1, startColumnIndex, 1, endColumnIndex).EntireColumn.Ungroup();
        }

        public void UngroupRow(int rowIndex, bool allGroupings = false)
        {
            UngroupRows(rowIndex, rowIndex, allGroupings);
        }

        /// <summary>
        /// The Ungroup call sits inside the try, so a failure to ungroup surfaces as
        /// InvalidRangeException with the same "Couldn't get range" message as a bad range.
        /// </summary>
        public void UngroupRows(int startRowIndex, int endRowIndex, bool allGroupings = false)
        {
            try
            {
                Self.Range[Self.Cells[startRowIndex, 1],
                    Self.Cells[endRowIndex, 1]].Ungroup();
            }
            catch (COMException e)
            {
                string descriptor =
                    $"start row: {startRowIndex} start column: {1} end row: {endRowIndex} end column: {1}";
                throw new InvalidRangeException(
                    $"Couldn't get range (" + descriptor +
                    $") from worksheet {Name}. (COMException: {e.Message})");
            }
        }

        /// <summary>
        /// Excel freezes above and to the left of the active cell, so FreezePanes(2, 2) activates
        /// B2 and freezes row 1 and column A.
        /// </summary>
        public void FreezePanes(int row, int column)
        {
            GetCell(row, column).Activate();
            Self.Application.ActiveWindow.FreezePanes = true;
        }

        /// <summary>
        /// Acts on whichever window is active, not necessarily one showing this sheet.
        /// </summary>
        public void UnfreezePanes()
        {
            Self.Application.ActiveWindow.FreezePanes = false;
        }

        /// <summary>
        /// Gridline visibility is a per-sheet window setting, so this sheet is selected to read it,
        /// and the previously active sheet is selected again if there was one.
        /// </summary>
        public bool IsGridlinesVisible()
        {
            Microsoft.Office.Interop.Excel.Worksheet activeSheetBeforeSwitching =
                Self.Application.ActiveSheet;
            Self.Select();
            bool isGridlinesVisible = Self.Application.ActiveWindow.DisplayGridlines;
            if (activeSheetBeforeSwitching != null)
                activeSheetBeforeSwitching.Select();
            return isGridlinesVisible;
        }

        public void HideGridlines()
        {
            ShowHideGridlines(false);
        }

        public void ShowGridlines()
        {
            ShowHideGridlines(true);
        }

        /// <summary>
        /// Uses the same select, change and reselect pattern as IsGridlinesVisible, and leaves this
        /// sheet selected only when no sheet was active before.
        /// </summary>
        private void ShowHideGridlines(bool displayGridlines)
        {
            Microsoft.Office.Interop.Excel._Worksheet activeSheetBeforeSwitching =
                Self.Application.ActiveSheet;
            Self.Select();
            Self.Application.ActiveWindow.DisplayGridlines = displayGridlines;
            if (activeSheetBeforeSwitching == null)
                return;
            activeSheetBeforeSwitching.Select();
        }

        /// <summary>
        /// Returns null when the active window has no split or no panes. Otherwise it adds the
        /// split to the first pane's scroll position: with SplitRow 2, SplitColumn 1 and pane 1 at
        /// row 1 and column 1, the result is B3, the first cell not frozen.
        /// </summary>
        public IRange GetFreezedPanes()
        {
            Microsoft.Office.Interop.Excel.Window currentWindow = Self.Application.ActiveWindow;

            if ((currentWindow.SplitRow == 0 && currentWindow.SplitColumn == 0) ||
                currentWindow.Panes.Count < 1)
                return null;

            return GetCell(currentWindow.Panes[1].ScrollRow + currentWindow.SplitRow,
                currentWindow.Panes[1].ScrollColumn + currentWindow.SplitColumn);
        }

        /// <summary>
        /// ChartObjects returns an untyped object, so a result that is not a ChartObjects
        /// collection counts as having no charts.
        /// </summary>
        public bool HasCharts()
        {
            Microsoft.Office.Interop.Excel.ChartObjects chartObjects =
                Self.ChartObjects() as Microsoft.Office.Interop.Excel.ChartObjects;
            return chartObjects == null ? false : chartObjects.Count > 0;
        }

        public IChartCollection GetCharts()
        {
            return new ChartCollection(Self.ChartObjects());
        }

        /// <summary>
        /// The string is passed unchanged as the ChartObjects index argument, and the embedded
        /// chart is wrapped.
        /// </summary>
        public IChart GetChartByIndex(string i)
        {
            return new Chart(Self.ChartObjects(i).Chart);
        }

        /// <summary>
        /// Covers A1 to the bottom-right data corner from GetLastDataCell, unlike
        /// DeleteFormatConditions, which uses the tracked last cell. An empty sheet therefore gives
        /// the conditions of A1 only.
        /// </summary>
        public IFormatConditions GetConditionalFormattings()
        {
            IRange lastCell = GetLastDataCell();
            return new Range(Self.Range[Self.Cells[1, 1],
                Self.Cells[lastCell.Row, lastCell.Column]]).FormatConditions;
        }
    }
}
