using System.Collections.Generic;
using System.Drawing;

namespace XlInterface
{
    /// <summary>Base interface for representing a Worksheet in Excel.</summary>
    public interface IWorksheet
    {
        /// <summary>Gets the application.</summary>
        IApplication Application { get; }

        /// <summary>Gets the code name of the <see cref="IWorksheet"/>.</summary>
        string CodeName { get; }

        /// <summary>Gets the shapes of the <see cref="IWorksheet"/>.</summary>
        IShapeCollection ShapeCollection { get; }

        /// <summary>Gets the first cell of a circular reference, or null when there is none.</summary>
        IRange GetCircularReferenceCell { get; }

        /// <summary>Gets or sets the name of the <see cref="IWorksheet"/>.</summary>
        string Name { get; set; }

        /// <summary>Gets the page setup of the <see cref="IWorksheet"/>.</summary>
        IPageSetup PageSetup { get; }

        /// <summary>Gets or sets the colour of the worksheet's tab.</summary>
        Color TabColor { get; set; }

        /// <summary>Gets the used range of the <see cref="IWorksheet"/>.</summary>
        IRange UsedRange { get; }

        /// <summary>Gets the VBA module behind the <see cref="IWorksheet"/>.</summary>
        IVbaModule VbaModule { get; }

        /// <summary>Gets the workbook of the <see cref="IWorksheet"/>.</summary>
        IWorkbook Workbook { get; }

        /// <summary>Gets or sets if the <see cref="IWorksheet"/> is visible.</summary>
        bool Visible { get; set; }

        /// <summary>Gets or sets the zoom of the <see cref="IWorksheet"/>.</summary>
        int Zoom { get; set; }

        /// <summary>Gets or sets the first column visible from the left of the window.</summary>
        int FirstVisibleColumnFromLeft { get; set; }

        /// <summary>Gets the pictures of the <see cref="IWorksheet"/>.</summary>
        IPictureCollection Pictures { get; }

        /// <summary>Gets if the <see cref="IWorksheet"/> is protected.</summary>
        bool Protected { get; }

        void Activate();

        void CollapseAllGroupings();

        /// <summary>
        /// All three arguments are optional, so a caller may give a sheet to go before, a sheet to
        /// go after, or neither, and may leave the name out.
        /// </summary>
        void Copy(IWorksheet beforeSheet = null, IWorksheet afterSheet = null, string newWorksheetName = null);

        void Delete();

        void DeleteColumn(int columnIndex);

        void DeleteColumns(int columnIndex, int columnCount);

        void DeleteFormatConditions();

        void DeleteFormatConditions(string formula1Contains);

        void DeleteRow(int rowIndex);

        void DeleteRows(int rowIndex, int rowCount);

        void ExpandAllGroupings();

        /// <summary>
        /// By default the search looks in both formulas and values and ignores case.
        /// </summary>
        IEnumerable<IRange> FindAll(string key, FindOptions findOptions = FindOptions.FormulasAndValues, bool isCaseSensitive = false);

        /// <summary>
        /// Row comes before column, the reverse of an A1 address such as B3.
        /// </summary>
        IRange GetCell(int rowIndex, int columnIndex);

        IRange GetFreezedPanes();

        IRange GetLastCell();

        /// <summary>
        /// WorksheetExtensions.GetLastRow allows for this returning null.
        /// </summary>
        IRange GetLastDataCell();

        IRange GetLastColumn(int rowNumber);

        int GetLastColumnNumber(int rowNumber);

        /// <summary>
        /// This overload needs a column. The argument-less GetLastRow() in WorksheetExtensions is a
        /// separate method built on GetLastDataCell.
        /// </summary>
        IRange GetLastRow(int columnNumber, int edgeRowsToCheck = 0);

        /// <summary>
        /// Has the same edgeRowsToCheck default as GetLastRow, so the range and number forms are
        /// called alike.
        /// </summary>
        int GetLastRowNumber(int columnNumber, int edgeRowsToCheck = 0);

        bool HasMergedCells();

        IEnumerable<IRange> GetMergedCells();

        IEnumerable<IName> GetNames();

        /// <summary>
        /// The order is start row, start column, end row, end column. IntersectionWithUsedDataRange
        /// passes its bounds in this order.
        /// </summary>
        IRange GetRange(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex);

        IRange GetRange(string address);

        void GroupColumn(int columnIndex);

        void GroupColumns(int startColumnIndex, int endColumnIndex);

        void GroupRow(int rowIndex);

        void GroupRows(int startRowIndex, int endRowIndex);

        void GroupRows(int startRowIndex, int endRowIndex, bool hide);

        void FreezePanes(int rowIndex, int columnIndex);

        void HideColumnDetail(int columnIndex);

        void HideColumnDetail(int startColumnIndex, int endColumnIndex);

        void HideRowDetail(int rowIndex);

        void HideRowDetail(int startRowIndex, int endRowIndex);

        void InsertColumn(int newColumnNumber);

        void InsertColumns(int newColumnNumber, int numberOfColumns = 1);

        void InsertRow(int newRowNumber);

        void InsertRows(int newRowNumber, int numberOfRows = 1);

        bool IsVisible();

        bool IsColumnDetailShown(int columnIndex);

        bool IsColumnDetailShown(int startColumnIndex, int endColumnIndex);

        bool IsColumnGrouped(int columnIndex);

        bool IsColumnGrouped(int startColumnIndex, int endColumnIndex);

        bool IsColumnHidden(int columnIndex);

        bool IsColumnHidden(int startColumnIndex, int endColumnIndex);

        bool IsRowDetailShown(int rowIndex);

        bool IsRowDetailShown(int startRowIndex, int endRowIndex);

        bool IsRowGrouped(int rowIndex);

        bool IsRowGrouped(int startRowIndex, int endRowIndex);

        bool IsRowHidden(int rowIndex);

        bool IsRowHidden(int startRowIndex, int endRowIndex);

        void Select();

        void ShowColumnDetail(int columnIndex);

        void ShowColumnDetail(int startColumnIndex, int endColumnIndex);

        void ShowRowDetail(int rowIndex);

        void ShowRowDetail(int startRowIndex, int endRowIndex);

        void Replace(string oldText, string newText);

        void UnfreezePanes();

        bool IsGridlinesVisible();

        void HideGridlines();

        void ShowGridlines();

        void UngroupColumn(int columnIndex);

        void UngroupColumns(int startColumnIndex, int endColumnIndex);

        void UngroupRow(int rowIndex, bool allGroupings = false);

        void UngroupRows(int startRowIndex, int endRowIndex, bool allGroupings = false);

        bool HasCharts();

        IChartCollection GetCharts();

        IFormatConditions GetConditionalFormattings();
    }

    /// <inheritdoc />
    public interface IWorksheet<TWorksheet> : IWorksheet
    {
        /// <summary>
        /// Typed as TWorksheet, the type argument the implementing class supplies.
        /// </summary>
        TWorksheet Self { get; }
    }
}
