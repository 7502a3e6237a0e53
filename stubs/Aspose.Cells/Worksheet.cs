// Stands in for Aspose.Cells.Worksheet: one ClosedXML worksheet. Shapes and charts are kept in memory only.
namespace Aspose.Cells
{
    using System.Drawing;
    using System.Linq;
    using ClosedXML.Excel;
    using Aspose.Cells.Charts;
    using Aspose.Cells.Drawing;

    public class Worksheet
    {
        private ConditionalFormattingCollection conditionalFormattings;

        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            Workbook = workbook;
            X = sheet;
            CodeName = sheet.Name;
            Cells = new Cells(this);
            Comments = new CommentCollection(this);
            Validations = new ValidationCollection(this);
        }

        internal IXLWorksheet X { get; set; }

        public Workbook Workbook { get; }

        public Cells Cells { get; }

        public CommentCollection Comments { get; }

        public ValidationCollection Validations { get; }

        public ShapeCollection Shapes { get; } = new ShapeCollection();

        public ChartCollection Charts { get; } = new ChartCollection();

        public PictureCollection Pictures => new PictureCollection(this);

        public HyperlinkCollection Hyperlinks => new HyperlinkCollection(this);

        public PageSetup PageSetup => new PageSetup(X.PageSetup);

        public ConditionalFormattingCollection ConditionalFormattings =>
            conditionalFormattings ?? (conditionalFormattings = new ConditionalFormattingCollection(this));

        public string CodeName { get; }

        public string Name
        {
            get => X.Name;
            set => X.Name = value;
        }

        public int Index => X.Position - 1;

        public Color TabColor
        {
            get => Colors.ToColor(X.TabColor, Workbook);
            set => X.TabColor = Colors.ToXL(value);
        }

        public bool IsVisible
        {
            get => X.Visibility == XLWorksheetVisibility.Visible;
            set => X.Visibility = value ? XLWorksheetVisibility.Visible : XLWorksheetVisibility.Hidden;
        }

        public int Zoom
        {
            get => X.SheetView.ZoomScale;
            set => X.SheetView.ZoomScale = value;
        }

        public bool IsGridlinesVisible
        {
            get => X.ShowGridLines;
            set => X.ShowGridLines = value;
        }

        /// <summary>
        /// Each read builds a new object holding only the password flag, and nothing set on it
        /// reaches the sheet; in Aspose.Cells, Protection is the sheet's own object with its full
        /// set of protection settings.
        /// </summary>
        public Protection Protection => new Protection { IsProtectedWithPassword = X.IsPasswordProtected };

        public string ActiveCell
        {
            get => X.ActiveCell?.Address.ToString() ?? "A1";
            set => X.ActiveCell = X.Cell(value);
        }

        public PaneCollection GetPanes() => new PaneCollection(X.SheetView);

        public void MoveTo(int index)
        {
            X.Position = index + 1;
        }

        /// <summary>Makes this sheet a copy of the source sheet (contents, formats, names of its own).</summary>
        public void Copy(Worksheet source)
        {
            var name = X.Name;
            var position = X.Position;
            X.Delete();
            X = source.X.CopyTo(Workbook.X, name, position);
            conditionalFormattings = null;
        }

        public bool GetFreezedPanes(out int row, out int column, out int rows, out int columns)
        {
            rows = row = X.SheetView.SplitRow;
            columns = column = X.SheetView.SplitColumn;
            return rows > 0 || columns > 0;
        }

        /// <summary>
        /// The row and column arguments are ignored in this stub, so only the frozen row and column
        /// counts reach ClosedXML; Aspose.Cells also uses them to place the split.
        /// </summary>
        public void FreezePanes(int row, int column, int freezedRows, int freezedColumns)
        {
            X.SheetView.Freeze(freezedRows, freezedColumns);
        }

        public void UnFreezePanes()
        {
            X.SheetView.SplitRow = 0;
            X.SheetView.SplitColumn = 0;
        }

        public void Replace(string oldString, string newString)
        {
            foreach (var cell in X.CellsUsed(c => !c.HasFormula && c.Value.IsText && c.GetText().Contains(oldString)))
            {
                cell.Value = cell.GetText().Replace(oldString, newString);
            }
        }

        public void SelectRange(int startRow, int startColumn, int totalRows, int totalColumns, bool removeOthers)
        {
            if (removeOthers)
            {
                X.SelectedRanges.RemoveAll();
            }
            X.Range(startRow + 1, startColumn + 1, startRow + totalRows, startColumn + totalColumns).Select();
        }

        public void AutoFitRows(int startRow, int endRow)
        {
            X.Rows(startRow + 1, endRow + 1).AdjustToContents();
        }

        public void AutoFitColumns(int firstColumn, int lastColumn)
        {
            X.Columns(firstColumn + 1, lastColumn + 1).AdjustToContents();
        }

        public void AutoFitRow(int row)
        {
            X.Row(row + 1).AdjustToContents();
        }

        public void AutoFitColumn(int column)
        {
            X.Column(column + 1).AdjustToContents();
        }
    }

    /// <summary>Stands in for Aspose.Cells.Protection.</summary>
    public class Protection
    {
        public bool IsProtectedWithPassword { get; internal set; }
    }

    /// <summary>Stands in for Aspose.Cells.PaneCollection: the sheet view's scroll position.</summary>
    public class PaneCollection
    {
        private readonly IXLSheetView view;

        internal PaneCollection(IXLSheetView view)
        {
            this.view = view;
        }

        public int FirstVisibleColumnOfRightPane
        {
            get => (view.TopLeftCellAddress?.ColumnNumber ?? 1) - 1;
            set => view.TopLeftCellAddress = view.Worksheet.Cell(view.TopLeftCellAddress?.RowNumber ?? 1, value + 1).Address;
        }
    }
}
