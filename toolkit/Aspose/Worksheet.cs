/*
 * Adapts a library worksheet (held in Self) to the IWorksheet interface. Callers use 1-based row
 * and column numbers, which are converted to the library's 0-based indexes at each call into Self.
 * Most members delegate straight to Self, and collection properties build a fresh adapter on every
 * read. GetLastCell drives UsedRange, the collapse and expand helpers and the last-row and
 * last-column ranges. GetCell and GetRange are the common exits, and any single-cell result comes
 * back as a Cell rather than a Range.
 */
namespace Aspose
{
    using Cells;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using XlInterface;

    /// <summary>
    /// Holds no state of its own beyond the wrapped sheet, so two adapters built over the same
    /// library sheet see the same data and changes.
    /// </summary>
    public class Worksheet : IWorksheet<Cells.Worksheet>
    {
        public Worksheet(Cells.Worksheet worksheet)
        {
            Self = worksheet;
        }

        /// <summary>
        /// The wrapped library worksheet; every member reads or changes the workbook through it.
        /// </summary>
        public Cells.Worksheet Self { get; }

        public IApplication Application
        {
            // Reaches the application through a newly built Workbook adapter, because the sheet
            // keeps no application reference itself.
            get { return Workbook.Application; }
        }

        public string CodeName
        {
            get { return Self.CodeName; }
        }

        public IShapeCollection ShapeCollection
        {
            // A new collection adapter is created on each read, so callers should not count on
            // getting the same object back.
            get { return new ShapeCollection(Self.Shapes); }
        }

        public IRange GetCircularReferenceCell
        {
            // Finds the first cell that takes part in a circular reference by running a full
            // workbook calculation with a monitor attached, so calling it recalculates every
            // formula in the workbook.
            get
            {
                // Iterative calculation is switched on only for the duration of this calculation;
                // the caller's setting is saved here and put back once the calculation returns.
                bool originalCalculationValue = Self.Workbook.Settings.FormulaSettings.EnableIterativeCalculation;
                Self.Workbook.Settings.FormulaSettings.EnableIterativeCalculation = true;
                CalculationOptions calculationOptions = new CalculationOptions();
                CircularMonitor circularMonitor = new CircularMonitor();
                calculationOptions.CalculationMonitor = circularMonitor;
                Self.Workbook.CalculateFormula(calculationOptions);
                {
                    Self.Workbook.Settings.FormulaSettings.EnableIterativeCalculation = originalCalculationValue;
                    // Only the first entry the monitor recorded is returned; null means the
                    // calculation reported no circular reference.
                    if (circularMonitor.Circulars.Count != 0)
                    {
                        return (Cell) circularMonitor.Circulars[0];
                    }
                    return null;
                }
            }
        }

        public XlInterface.WorksheetGroups.WorksheetGroups RangeGroups
        {
            get => new XlInterface.WorksheetGroups.WorksheetGroups((this));
        }

        public string Name
        {
            get { return Self.Name; }
            set { Self.Name = value; }
        }

        public IPageSetup PageSetup
        {
            get { return new PageSetup(Self.PageSetup); }
        }

        public Color TabColor
        {
            get { return Self.TabColor; }
            set { Self.TabColor = value; }
        }

        public IRange UsedRange
        {
            get
            {
                var lastCell = GetLastCell();
                // Spans from A1 to the last cell, so an empty sheet gives a one-cell range, and
                // GetRange returns that as a Cell.
                return GetRange(1, 1, lastCell.Row, lastCell.Column);
            }
        }

        public IVbaModule VbaModule
        {
            // The lookup is keyed by the sheet's code name, not by its display Name, so renaming
            // the tab does not change which module is found.
            get { return Workbook.VbaModules.VbaModuleDictionary[CodeName]; }
        }

        public IWorkbook Workbook
        {
            get { return new Workbook(Self.Workbook); }
        }

        public bool Visible
        {
            // Reading goes through IsVisible, which gives false when there is no wrapped sheet;
            // writing assigns straight to Self.
            get { return IsVisible(); }
            set { Self.IsVisible = value; }
        }

        public int Zoom
        {
            get { return Self.Zoom; }
            set { Self.Zoom = value; }
        }

        public int FirstVisibleColumnFromLeft
        {
            // The library counts pane columns from 0 while this property counts from 1, so a
            // library value of 0 reads as column 1, and setting 5 stores 4.
            get { return Self.GetPanes().FirstVisibleColumnOfRightPane + 1; }
            set
            {
                var panesProperty = Self.GetPanes();
                panesProperty.FirstVisibleColumnOfRightPane = value - 1;
            }
        }

        public IPictureCollection Pictures
        {
            get { return new PictureCollection(Self.Pictures); }
        }

        public bool Protected
        {
            // True only when the protection has a password; a sheet protected without one reads as
            // false.
            get { return Self.Protection.IsProtectedWithPassword; }
        }

        public void Activate()
        {
            // Self.Index is the library's 0-based position among the workbook's sheets, which is
            // the form ActiveSheetIndex takes.
            Self.Workbook.Worksheets.ActiveSheetIndex = Self.Index;
        }

        public void CollapseAllGroupings()
        {
            // Walks every column and every row from 1 up to the last cell and hides group detail
            // at each one.
            var lastcell = GetLastCell();
            HideColumnDetail(1, lastcell.Column);
            HideRowDetail(1, lastcell.Row);
        }

        public void Copy(IWorksheet beforeSheet = null, IWorksheet afterSheet = null, string newWorksheetName = null)
        {
            // The new sheet's position is worked out from whichever reference sheet is given, with
            // beforeSheet taking priority when both are passed.
            var index = 0;
            Worksheet sheet;
            if (beforeSheet != null)
            {
                sheet = beforeSheet as Worksheet;
                index = sheet.Self.Index;
                // A reference sheet at index 2 puts the copy at index 2 and pushes that sheet one
                // place right; a negative index is clamped to 0.
                index = index < 0 ? 0 : index;
            }
            else if (afterSheet != null)
            {
                sheet = afterSheet as Worksheet;
                // Placing after a sheet at index 2 gives index 3.
                index = sheet.Self.Index + 1;
            }
            else
            {
                throw new ArgumentException(
                    "Either a beforeSheet or afterSheet argument needs to be passed in");
            }

            // With no name given, the copy asks for this sheet's own name.
            newWorksheetName = newWorksheetName == null ? Name : newWorksheetName;
            // The copy is added to the reference sheet's workbook, which need not be the workbook
            // that holds this sheet.
            Worksheet newSheet = sheet.Workbook.AddNewWorksheet(newWorksheetName) as Worksheet;
            // The empty sheet is moved into place first, and only then is this sheet's content
            // copied onto it.
            newSheet.Self.MoveTo(index);
            newSheet.Self.Copy(Self);
        }

        public void Delete()
        {
            // Removes by the sheet's current 0-based position, so this adapter must not be used on
            // the removed sheet afterwards.
            Self.Workbook.Worksheets.RemoveAt(Self.Index);
        }

        public void DeleteColumn(int columnIndex)
        {
            // Converts the 1-based column to 0-based; the true flag asks the library to update
            // references to shifted cells.
            Self.Cells.DeleteColumn(columnIndex - 1, true);
        }

        public void DeleteColumns(int columnIndex, int columnCount)
        {
            Self.Cells.DeleteColumns(columnIndex - 1, columnCount, true);
        }

        public void DeleteFormatConditions()
        {
            var formatConditions = Self.ConditionalFormattings;
            // Always removes the first entry until none remain, because removing shifts the later
            // entries down by one.
            while (formatConditions.Count > 0)
            {
                formatConditions.RemoveAt(0);
            }
        }

        /// <summary>
        /// Removes only the conditions whose first formula contains the given text; conditions with
        /// an empty or missing first formula are kept.
        /// </summary>
        public void DeleteFormatConditions(string formula1Contains)
        {
            var formatConditions = Self.ConditionalFormattings;
            if (formatConditions.Any())
            {
                foreach (FormatConditionCollection conditionCollection in formatConditions)
                {
                    var stop = conditionCollection.Count;
                    // Walks each collection backwards so that removing entry i does not shift the
                    // entries still to be visited.
                    for (var i = stop - 1; i >= 0; i--)
                    {
                        var condition = new FormatCondition(conditionCollection[i]);
                        if (!string.IsNullOrEmpty(condition.Formula1) && condition.Formula1.Contains(formula1Contains))
                        {
                            conditionCollection.RemoveCondition(i);
                        }
                    }
                }
            }
        }

        public void DeleteRow(int rowIndex)
        {
            // Deletes exactly one row at the 0-based position, with references updated just as
            // DeleteRows does.
            Self.Cells.DeleteRows(rowIndex - 1, 1, true);
        }

        public void DeleteRows(int rowIndex, int rowCount)
        {
            Self.Cells.DeleteRows(rowIndex - 1, rowCount, true);
        }

        public void ExpandAllGroupings()
        {
            // Mirror of CollapseAllGroupings: shows group detail for every column and row up to
            // the last cell.
            var lastcell = GetLastCell();
            ShowColumnDetail(1, lastcell.Column);
            ShowRowDetail(1, lastcell.Row);
        }

        public IEnumerable<IRange> FindAll(string key, XlInterface.FindOptions findOptions = XlInterface.FindOptions.EntireCell,
            bool isCaseSensitive = false)
        {
            // Maps the interface's find option onto the library's look-in type; any value other
            // than the three handled ones throws before any search runs.
            var asposeFindOptions = new Cells.FindOptions
            {
                LookInType = findOptions == XlInterface.FindOptions.WholeFormula
                    ? LookInType.Formulas
                    : findOptions == XlInterface.FindOptions.WholeFormulaValue
                        ? LookInType.Values
                        : findOptions == XlInterface.FindOptions.EntireCell
                            ? LookInType.Contents
                            : throw new ArgumentOutOfRangeException(
                                nameof(findOptions), findOptions, "Invalid find option"),
                CaseSensitive = isCaseSensitive
            };
            var returnValue = new List<IRange>();
            // A null start cell makes the library search from the top of the sheet; each later
            // call resumes after the cell last found.
            var cell = Self.Cells.Find(key, null, asposeFindOptions);
            var initCell = cell;
            while (cell != null)
            {
                // Library cells are 0-based, so a match at row 0, column 2 is returned as
                // GetCell(1, 3).
                returnValue.Add(GetCell(cell.Row + 1, cell.Column + 1));
                cell = Self.Cells.Find(key, cell, asposeFindOptions);
                // The search wraps around to the top of the sheet, so the loop ends once it comes
                // back to the first match; without this check it would never stop.
                if (cell != null && cell.Column == initCell.Column && cell.Row == initCell.Row)
                {
                    cell = null;
                }
            }

            return returnValue;
        }

        public IRange GetCell(int rowIndex, int columnIndex)
        {
            // Both numbers are 1-based; GetCell(1, 1) reads library cell [0, 0].
            return new Cell(Self.Cells[rowIndex - 1, columnIndex - 1]);
        }

        public IEnumerable<IComment> GetComments()
        {
            // Lazily evaluated: each enumeration builds new Comment adapters, each linked back to
            // this worksheet.
            return Self.Comments.Select(c => new Comment(c, this));
        }

        public IRange GetFreezedPanes()
        {
            // Only the first row and column reported by the library are used; the other two values
            // are discarded.
            if (!Self.GetFreezedPanes(out var row1, out var col1, out int row2, out int col2))
            {
                return null;
            }

            // row1 and col1 come straight from the library as 0-based indexes and are used without
            // conversion.
            return new Cell(Self.Cells[row1, col1]);
        }

        /// <summary>
        /// Returns the bottom-right cell of every cell the library stores, not only those holding
        /// data.
        /// </summary>
        public IRange GetLastCell()
        {
            var maxRow = Self.Cells.MaxRow;
            var maxColumn = Self.Cells.MaxColumn;
            // A stored maximum of 4 becomes row 5, and an empty sheet's -1 becomes row 1, so the
            // result is never below row 1 in either direction.
            maxRow = maxRow >= 0 ? maxRow + 1 : maxRow + 2;
            maxColumn = maxColumn >= 0 ? maxColumn + 1 : maxColumn + 2;
            return GetCell(maxRow, maxColumn);
        }

        /// <summary>
        /// Same conversion as GetLastCell but built on the library's data-only maxima, so cells
        /// that carry only formatting are left out.
        /// </summary>
        public IRange GetLastDataCell()
        {
            var maxRow = Self.Cells.MaxDataRow;
            var maxColumn = Self.Cells.MaxDataColumn;
            maxRow = maxRow >= 0 ? maxRow + 1 : maxRow + 2;
            maxColumn = maxColumn >= 0 ? maxColumn + 1 : maxColumn + 2;
            return GetCell(maxRow, maxColumn);
        }


        public IRange GetLastColumn(int rowNumber)
        {
            // Builds a one-column range from row 1 down to the sheet's last row, at the last data
            // column of the given row.
            var lastRow = GetLastCell().Row;
            var lastColumn = GetLastColumnNumber(rowNumber);
            return GetRange(1, lastColumn, lastRow, lastColumn);
        }

        public int GetLastColumnNumber(int rowNumber)
        {
            // Rows takes a 0-based index, so row number 1 reads library row 0.
            var cell = Self.Cells.Rows[rowNumber - 1].LastDataCell;

            if (cell == null)
            {
                // A row with no data cell reports column 1 instead of failing.
                return 1;
            }
            return new Cell(cell).Column;
        }

        public IRange GetLastRow(int columnNumber, int edgeRowsToCheck = 0)
        {
            // Builds a one-row range from column 1 across to the sheet's last column.
            var lastRow = GetLastRowNumber(columnNumber, edgeRowsToCheck);
            var lastColumn = GetLastCell().Column;
            return GetRange(lastRow, 1, lastRow, lastColumn);
        }

        public int GetLastRowNumber(int columnNumber, int edgeRowsToCheck = 0)
        {
            // The column is converted to 0-based and the returned row back to 1-based, so data
            // ending at library row 9 gives row 10.
            return Self.Cells.GetLastDataRow(columnNumber - 1) + 1;
        }

        public bool HasMergedCells()
        {
            var cellAreas = Self.Cells.GetMergedAreas();
            // Any merged area at all makes this true.
            return cellAreas.Count() > 0;
        }

        public IEnumerable<IRange> GetMergedCells()
        {
            // Each merged area's 0-based inclusive corners are converted to 1-based; a merged area
            // of one cell would come back as a Cell through GetRange.
            return Self.Cells.GetMergedAreas()
                .Cast<CellArea>()
                .Select(cellArea => GetRange(cellArea.StartRow + 1,
                    cellArea.StartColumn + 1, cellArea.EndRow + 1,
                    cellArea.EndColumn + 1));
        }

        public IEnumerable<IName> GetNames()
        {
            // Names are stored at workbook level, so each one is filtered by the sheet it is
            // scoped to.
            foreach (Cells.Name nameRange in Self.Workbook.Worksheets.Names)
            {
                // The name's SheetIndex is compared with this sheet's 0-based Index plus one.
                if (nameRange.SheetIndex == Self.Index + 1)
                    yield return new Name(nameRange, Workbook);
            }
        }

        public IRange GetRange(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex)
        {
            // Start is converted to 0-based and the inclusive bounds become counts: GetRange(2, 3,
            // 4, 5) starts at [1, 2] and spans 3 rows and 3 columns.
            var rangeAspose = Self.Cells.CreateRange(startRowIndex - 1, startColumnIndex - 1,
                endRowIndex - startRowIndex + 1, endColumnIndex - startColumnIndex + 1);
            // A one-by-one range is handed back as a Cell so callers get cell behaviour for single
            // cells.
            if (rangeAspose.RowCount * rangeAspose.ColumnCount == 1)
            {
                return GetCell(startRowIndex, startColumnIndex);
            }
            return new Range(rangeAspose);
        }

        public IRange GetRange(string address)
        {
            try
            {
                // The address is parsed by the library; one the library rejects with a
                // CellsException makes this method return null instead of throwing.
                var rangeAspose = Self.Cells.CreateRange(address);
                if (rangeAspose.RowCount * rangeAspose.ColumnCount == 1)
                {
                    // The range's 0-based first row and column are converted back to 1-based
                    // before calling GetCell.
                    return GetCell(rangeAspose.FirstRow + 1, rangeAspose.FirstColumn + 1);
                }

                return new Range(rangeAspose);
            }
            catch (CellsException)
            {
                return null;
            }
        }

        public void GroupColumn(int columnIndex)
        {
            // A single column is grouped as a range that starts and ends at it.
            GroupColumns(columnIndex, columnIndex);
        }

        public void GroupColumns(int startColumnIndex, int endColumnIndex)
        {
            // Both bounds are inclusive and 1-based here, converted to 0-based for the library.
            Self.Cells.GroupColumns(startColumnIndex - 1, endColumnIndex - 1);
        }

        public void GroupRow(int rowIndex)
        {
            GroupRows(rowIndex, rowIndex);
        }

        public void GroupRows(int startRowIndex, int endRowIndex)
        {
            Self.Cells.GroupRows(startRowIndex - 1, endRowIndex - 1);
        }

        public void GroupRows(int startRowIndex, int endRowIndex, bool hide)
        {
            // The hide flag is passed through, choosing whether the newly grouped rows start
            // collapsed.
            Self.Cells.GroupRows(startRowIndex - 1, endRowIndex - 1, hide);
        }

        public void FreezePanes(int rowIndex, int columnIndex)
        {
            // The same 0-based row and column serve as the split position and as the first visible
            // cell of the scrolling pane.
            Self.FreezePanes(rowIndex - 1, columnIndex - 1, rowIndex - 1, columnIndex - 1);
        }

        public void HideColumnDetail(int columnIndex)
        {
            HideColumnDetail(columnIndex, columnIndex);
        }

        public void HideColumnDetail(int startColumnIndex, int endColumnIndex)
        {
            // Goes column by column; the false argument tells the library this is a column, while
            // the row helpers pass true.
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                Self.Cells.HideGroupDetail(false, i - 1);
            }
        }

        public void HideRowDetail(int rowIndex)
        {
            HideRowDetail(rowIndex, rowIndex);
        }

        public void HideRowDetail(int startRowIndex, int endRowIndex)
        {
            for (var i = startRowIndex; i <= endRowIndex; i++)
            {
                // Same per-index walk as the column version, with true selecting rows.
                Self.Cells.HideGroupDetail(true, i - 1);
            }
        }

        public void InsertColumn(int newColumnNumber)
        {
            InsertColumns(newColumnNumber, 1);
        }

        public void InsertColumns(int newColumnNumber, int numberOfColumns = 1)
        {
            // Inserts before the given 1-based column, and the true flag asks the library to
            // update references to shifted cells.
            Self.Cells.InsertColumns(newColumnNumber - 1, numberOfColumns, true);
        }

        public void InsertRow(int newRowNumber)
        {
            InsertRows(newRowNumber, 1);
        }

        public void InsertRows(int newRowNumber, int numberOfRows = 1)
        {
            // Inserts before the given 1-based row, with references updated like InsertColumns.
            Self.Cells.InsertRows(newRowNumber - 1, numberOfRows, true);
        }

        public bool IsVisible()
        {
            // Gives false when there is no wrapped sheet, instead of throwing.
            return Self?.IsVisible ?? false;
        }

        public bool IsColumnDetailShown(int columnIndex)
        {
            return IsColumnDetailShown(columnIndex, columnIndex);
        }

        /// <summary>
        /// Every column in the inclusive range must be grouped and have a width above zero; the
        /// first column that fails ends the check with false.
        /// </summary>
        public bool IsColumnDetailShown(int startColumnIndex, int endColumnIndex)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                if (!IsColumnGrouped(i) || Self.Cells.GetColumnWidth(i - 1) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsColumnGrouped(int columnIndex)
        {
            return IsColumnGrouped(columnIndex, columnIndex);
        }

        /// <summary>
        /// A column counts as grouped when its outline level is above zero; one ungrouped column
        /// makes the whole range false.
        /// </summary>
        public bool IsColumnGrouped(int startColumnIndex, int endColumnIndex)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                if (Self.Cells.GetGroupedColumnOutlineLevel(i - 1) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsColumnHidden(int columnIndex)
        {
            return IsColumnHidden(columnIndex, columnIndex);
        }

        /// <summary>
        /// A column counts as hidden only when it is not grouped and its width is zero or less; any
        /// column that fails either test gives false.
        /// </summary>
        public bool IsColumnHidden(int startColumnIndex, int endColumnIndex)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                if (IsColumnGrouped(i) || Self.Cells.GetColumnWidth(i - 1) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsRowDetailShown(int rowIndex)
        {
            return IsRowDetailShown(rowIndex, rowIndex);
        }

        /// <summary>
        /// Row version of IsColumnDetailShown, using outline level and row height.
        /// </summary>
        public bool IsRowDetailShown(int startRowIndex, int endRowIndex)
        {
            for (var i = startRowIndex; i <= endRowIndex; i++)
            {
                if (!IsRowGrouped(i) || Self.Cells.GetRowHeight(i - 1) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsRowGrouped(int rowIndex)
        {
            return IsRowGrouped(rowIndex, rowIndex);
        }

        /// <summary>
        /// Row version of IsColumnGrouped, checking each row's outline level.
        /// </summary>
        public bool IsRowGrouped(int startRowIndex, int endRowIndex)
        {
            for (var i = startRowIndex; i <= endRowIndex; i++)
            {
                if (Self.Cells.GetGroupedRowOutlineLevel(i - 1) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsRowHidden(int rowIndex)
        {
            return IsRowHidden(rowIndex, rowIndex);
        }

        /// <summary>
        /// Row version of IsColumnHidden: a grouped row, or one with a positive height, makes the
        /// result false.
        /// </summary>
        public bool IsRowHidden(int startRowIndex, int endRowIndex)
        {
            for (var i = startRowIndex; i <= endRowIndex; i++)
            {
                if (IsRowGrouped(i) || Self.Cells.GetRowHeight(i - 1) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Select()
        {
            // Always throws, so callers of the interface must not rely on selecting a sheet
            // through this adapter.
            throw new NotSupportedException();
        }

        public void ShowColumnDetail(int columnIndex)
        {
            ShowColumnDetail(columnIndex, columnIndex);
        }

        public void ShowColumnDetail(int startColumnIndex, int endColumnIndex)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                // Walks each column in the inclusive range; false selects columns, matching
                // HideColumnDetail.
                Self.Cells.ShowGroupDetail(false, i - 1);
            }
        }

        public void ShowRowDetail(int rowIndex)
        {
            ShowRowDetail(rowIndex, rowIndex);
        }

        public void ShowRowDetail(int startRowIndex, int endRowIndex)
        {
            for (var i = startRowIndex; i <= endRowIndex; i++)
            {
                // Walks each row in the inclusive range with true selecting rows.
                Self.Cells.ShowGroupDetail(true, i - 1);
            }
        }

        public void Replace(string oldText, string newText)
        {
            // Replacement is done by the library across the whole sheet, not within a chosen
            // range.
            Self.Replace(oldText, newText);
        }

        public override string ToString()
        {
            // The display name, not the code name, is used as the text form.
            return Name;
        }

        public void UnfreezePanes()
        {
            Self.UnFreezePanes();
        }

        public bool IsGridlinesVisible()
        {
            return Self.IsGridlinesVisible;
        }

        public void HideGridlines()
        {
            Self.IsGridlinesVisible = false;
        }

        public void ShowGridlines()
        {
            Self.IsGridlinesVisible = true;
        }

        public void UngroupColumn(int columnIndex)
        {
            UngroupColumns(columnIndex, columnIndex);
        }

        public void UngroupColumns(int startColumnIndex, int endColumnIndex)
        {
            // Both bounds are inclusive and converted to 0-based.
            Self.Cells.UngroupColumns(startColumnIndex - 1, endColumnIndex - 1);
        }

        public void UngroupRow(int rowIndex, bool allGroupings = false)
        {
            UngroupRows(rowIndex, rowIndex, allGroupings);
        }

        public void UngroupRows(int startRowIndex, int endRowIndex, bool allGroupings = false)
        {
            // The allGroupings flag is forwarded unchanged to the library.
            Self.Cells.UngroupRows(startRowIndex - 1, endRowIndex - 1, allGroupings);
        }

        public bool HasCharts()
        {
            return Self.Charts.Count > 0;
        }

        public IChartCollection GetCharts()
        {
            // A new adapter over the sheet's chart collection is built on each call.
            return new ChartCollection(Self.Charts);
        }

        public IFormatConditions GetConditionalFormattings()
        {
            // The sheet's conditional formattings are wrapped in a new adapter on each call,
            // unlike the DeleteFormatConditions methods, which work on them directly.
            return new FormatConditions(Self.ConditionalFormattings);
        }
    }
}
