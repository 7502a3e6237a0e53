/*
 * Wraps an Aspose.Cells range behind the XlInterface range contract so callers can use
 * Excel-style, 1-based coordinates over a 0-based Aspose range. Each public property or method
 * either reads and writes the wrapped Aspose range or worksheet directly, or fans the operation
 * out cell by cell through GetCells and the worksheet wrapper's GetCell. Coordinates are converted
 * at that boundary: Row and Column add one to Aspose's FirstRow and FirstColumn, and methods that
 * call Aspose collections turn the range into 0-based, inclusive start and end indices. Derived
 * ranges such as Offset, Resize, ChangeRows and the border edges are built through the worksheet
 * wrapper's GetRange.
 */
namespace Aspose
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using ASP = Aspose.Cells;
    using XL = XlInterface;

    /// <summary>
    /// Holds no state of its own beyond the wrapped Aspose range, so two wrappers over the same
    /// Aspose range see the same cells. The Application, Workbook and Worksheet properties build a
    /// fresh wrapper on every access.
    /// </summary>
    public class Range : XL.IRange<ASP.Range>
    {
        /// <summary>
        /// Keeps the given Aspose range as is; the value is not checked for null here.
        /// </summary>
        public Range(ASP.Range range)
        {
            Self = range;
        }

        /// <summary>
        /// Top-left Aspose cell, fetched with GetCellOrNull, so it can be null; Formula and
        /// MergeArea read it with ?. for that reason.
        /// </summary>
        public virtual ASP.Cell Cell => Self.GetCellOrNull(0, 0);

        public virtual ASP.Range Self { get; }

        #region General

        public XL.IApplication Application => new Application(Self.Worksheet.Workbook);

        public XL.IBorders Borders => throw new NotImplementedException("Use Aspose.Cell");

        /// <summary>
        /// Converts Aspose's 0-based FirstColumn to the 1-based column, for example FirstColumn 1
        /// (column B) gives 2.
        /// </summary>
        public virtual int Column => Self.FirstColumn + 1;

        public int ColumnOutlineLevel
        {
            get => throw new NotSupportedException("Use Aspose.Cell");
            set => throw new NotSupportedException();
        }

        public virtual XL.IRange Columns => throw new NotImplementedException();

        public virtual int ColumnsCount => Self.ColumnCount;

        public bool HasFormatConditions => throw new NotImplementedException("Use Aspose.Cells");

        public virtual double ColumnWidth
        {
            get => Self.ColumnWidth;
            set => Self.ColumnWidth = value;
        }

        #endregion

        #region Comments

        public double CommentShapeHeight
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeHeightPt
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeHeightCm
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeLeft
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeTop
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeWidth
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeWidthPt
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public double CommentShapeWidthCm
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public XL.Placement CommentShapePlacement
        {
            get => throw new NotImplementedException("Use Aspose.Cell");
            set => throw new NotImplementedException("Use Aspose.Cell");
        }

        public string CommentText
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public string CommentHtmlNote
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public bool CommentVisible
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        public System.Drawing.Color? CommentBackgroundColor
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => throw new NotImplementedException("Use Aspose.Cells");
        }

        #endregion

        /// <summary>
        /// Counts areas rather than cells: a wrapper over one Aspose range always reports a single
        /// area, while CountCells gives the cell total.
        /// </summary>
        public virtual int Count => 1;

        /// <summary>
        /// Cell total of the rectangle, for example a 3-row by 4-column range gives 12.
        /// </summary>
        public virtual int CountCells => Self.RowCount * Self.ColumnCount;

        public XL.IRange Dependents => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// Flattens each cell's dependents in GetCells order; no duplicate removal is done here, so
        /// a cell that depends on several cells of this range can appear more than once.
        /// </summary>
        public IEnumerable<XL.IRange> DependentCells =>
            GetCells().SelectMany(c => c.DependentCells);

        [Obsolete("Use detail shown from the Worksheet level instead")]
        public bool? DetailShown => throw new NotImplementedException("Use Aspose.Worksheet");

        public XL.IRange DirectDependents => throw new NotImplementedException("Not supported by Aspose");

        public IEnumerable<XL.IRange> DirectDependentCells =>
            GetCells().SelectMany(c => c.DirectDependentCells);

        public XL.IRange DirectPrecedents => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// Only formula cells are examined, and each must be the concrete Cell wrapper for the cast
        /// to succeed; the per-cell lists are merged and duplicates removed with RangeComparer.
        /// </summary>
        public IEnumerable<XL.IRange> DirectPrecedentsSameSheetInUsedRange =>
            GetEnumerableFormulaCells().Cast<Cell>().SelectMany(cell => cell.DirectPrecedentsSameSheetInUsedRangeNonDistinct).Distinct(XL.RangeComparer.Instance);

        /// <summary>
        /// Same shape as the property above, but uses the interface member, so no cast to the
        /// concrete Cell is needed.
        /// </summary>
        public IEnumerable<XL.IRange> DirectPrecedentsByString =>
            GetEnumerableFormulaCells().SelectMany(cell => cell.DirectPrecedentsByString).Distinct(XL.RangeComparer.Instance);

        public void DuplicateFormatting(XL.IRange targetCell, bool honourGrouping, bool honourRowColumnDimensions) =>
            throw new NotSupportedException("Use at the Aspose.Cell level");

        /// <summary>
        /// Lazily yields one range per column, each spanning every row of this range; for B2:C4 it
        /// yields B2:B4 and then C2:C4.
        /// </summary>
        public IEnumerable<XL.IRange> EnumerableColumns
        {
            get
            {
                for (var columnIndex = Column; columnIndex < Column + ColumnsCount; columnIndex++)
                    yield return Worksheet.GetRange(Row, columnIndex, Row + RowsCount - 1, columnIndex);
            }
        }

        public virtual XL.IRange EntireColumn => new Range(Self.EntireColumn);

        public virtual XL.IRange EntireRow => new Range(Self.EntireRow);

        /// <summary>
        /// Spans from sheet row 1 down to the sheet's last used row, limited to this range's
        /// columns; for B5:C6 with last used row 40 it gives B1:C40.
        /// </summary>
        public XL.IRange EntireUsedColumn => 
            Worksheet.GetRange(1, Column, Worksheet.GetLastCell().Row, Column + ColumnsCount - 1);

        /// <summary>
        /// Spans from sheet column 1 across to the last used column, limited to this range's rows.
        /// </summary>
        public XL.IRange EntireUsedRow => 
            Worksheet.GetRange(Row, 1, Row + RowsCount - 1, Worksheet.GetLastCell().Column);

        public virtual object Formula
        {
            // Reads only the top-left cell's formula and returns null when that cell is absent.
            get => Cell?.Formula;
            // Writes the same formula text to every cell; ToList materialises the cells before any
            // are changed, and a null value is passed through as null.
            set => GetCells().ToList().ForEach(c => c.Formula = value?.ToString());
        }

        public bool FontBold
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            // Reading is not offered at range level, but writing sets the flag on each cell in
            // turn.
            set => GetCells().ToList().ForEach(c => c.FontBold = value);
        }

        public System.Drawing.Color DisplayFormatFontColor => throw new NotImplementedException("Use Aspose.Cells");

        public bool FontItalic
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => GetCells().ToList().ForEach(c => c.FontItalic = value);
        }

        public bool FontUnderline
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => GetCells().ToList().ForEach(c => c.FontUnderline = value);
        }

        public System.Drawing.Color FontColor
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => GetCells().ToList().ForEach(c => c.FontColor = value);
        }

        public double FontSize
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => GetCells().ToList().ForEach(c => c.FontSize = value);
        }

        public string FontStyle
        {
            get => throw new NotImplementedException("Use Aspose.Cells");
            set => GetCells().ToList().ForEach(c => c.FontStyle = value);
        }

        public bool HasArray => throw new NotImplementedException("Use Aspose.Cells");

        public bool HasDynamicArray => throw new NotImplementedException("Use Aspose.Cells");

        public bool HasError => throw new NotImplementedException("Use Aspose.Cells");

        public bool HasFormula => throw new NotImplementedException("Use Aspose.Cells");

        [Obsolete("Use hidden from the Worksheet level instead")]
        public bool Hidden => throw new NotImplementedException("Use Aspose.Worksheet");

        public XL.XlHorizontalAlignment HorizontalAlignment
        {
            get => throw new NotImplementedException();
            set => GetCells().ToList().ForEach(c => c.HorizontalAlignment = value);
        }

        public System.Uri Hyperlink
        {
            get
            {
                // Picks the first worksheet hyperlink whose area fully contains this range; a
                // hyperlink that covers only part of the range is not returned.
                var hyperlink = Self.Worksheet.Hyperlinks.Find(h =>
                    h.Area.StartRow <= Self.FirstRow && Self.FirstRow + Self.RowCount - 1 <= h.Area.EndRow &&
                    h.Area.StartColumn <= Self.FirstColumn && Self.FirstColumn + Self.ColumnCount - 1 <= h.Area.EndColumn)?.Address;

                // RelativeOrAbsolute lets addresses that are not absolute URIs still be wrapped;
                // an empty or missing address yields null.
                return !string.IsNullOrEmpty(hyperlink) ? new System.Uri(hyperlink, System.UriKind.RelativeOrAbsolute) : null;
            }
            // The value must not be null, since its IsAbsoluteUri is read. Hyperlinks that contain
            // the range are deleted first, then AddHyperlink also clears those held by the range
            // itself before adding the new one.
            set
            {
                // Remove existing hyperlink
                Self.Worksheet.Hyperlinks.FindAll(h =>
                    h.Area.StartRow <= Self.FirstRow && Self.FirstRow + Self.RowCount - 1 <= h.Area.EndRow &&
                    h.Area.StartColumn <= Self.FirstColumn && Self.FirstColumn + Self.ColumnCount - 1 <= h.Area.EndColumn)?.
                    ForEach(h => h.Delete());

                // Absolute URIs are stored in their normalised form, while relative ones keep the
                // exact text they were created from.
                AddHyperlink(value.IsAbsoluteUri ? value.AbsoluteUri : value.OriginalString);
            }
        }

        public bool IsNull => throw new NotImplementedException();

        #region InteriorColour

        public Color InteriorColor
        {
            get => throw new NotImplementedException();
            // Fill colour is set cell by cell through each cell wrapper.
            set => GetCells().ToList().ForEach(c => c.InteriorColor = value);
        }

        public System.Drawing.Color DisplayFormatInteriorColor => throw new NotImplementedException("Use Aspose.Cells");

        #endregion

        public int IndentLevel
        {
            get => throw new NotImplementedException();
            set => GetCells().ToList().ForEach(c => c.IndentLevel = value);
        }

        public double Left => throw new NotImplementedException();

        /// <summary>
        /// When the top-left cell sits in a merged block, the Aspose merged range is rewrapped
        /// through its address; otherwise, or when the cell is absent, the result is null.
        /// </summary>
        public XL.IRange MergeArea => Cell?.GetMergedRange() is ASP.Range aspoRange
            ? Worksheet.GetRange(aspoRange.Address)
            : (XL.IRange)null;

        public XL.IName Name
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the single cell to the right of the top-left cell, whatever the range's width.
        /// </summary>
        public XL.IRange Next => Worksheet.GetCell(Row, Column + 1);

        public object NumberFormat
        {
            get => throw new NotImplementedException("Use Aspose.Cell");
            set => GetCells().ToList().ForEach(c => c.NumberFormat = value);
        }

        public XL.IRange Precedents => throw new NotImplementedException();

        public IEnumerable<XL.IRange> PrecedentsByString => throw new NotImplementedException();

        /// <summary>
        /// Returns the cell to the left of the top-left cell, or null in the first column, for
        /// example Column 1 gives 0 and so null.
        /// </summary>
        public XL.IRange Previous => Column - 1 is int column && column > 0 ? Worksheet.GetCell(Row, column) : null;

        /// <summary>
        /// 1-based row, for example FirstRow 0 gives row 1.
        /// </summary>
        public virtual int Row => Self.FirstRow + 1;

        public virtual XL.IRange Rows => throw new NotImplementedException();

        public virtual int RowsCount => Self.RowCount;

        #region Comment

        public XL.IComment Comment => throw new NotImplementedException("Use Aspose.Cell");

        #endregion

        public virtual double RowHeight
        {
            get => Self.RowHeight;
            set => Self.RowHeight = value;
        }

        public IEnumerable<XL.IRange> EnumerableRows
        {
            get
            {
                for (var rowIndex = Row; rowIndex < Row + RowsCount; rowIndex++)
                    yield return Worksheet.GetRange(rowIndex, Column, rowIndex, Column + ColumnsCount - 1);
            }
        }

        public int RowOutlineLevel
        {
            get => throw new NotImplementedException("Use Aspose.Cells for outline levels");
            set => throw new NotImplementedException("Use Aspose.Cells for outline levels");
        }

        public double Top => throw new NotImplementedException();

        /// <summary>
        /// Value passes straight through to the Aspose range, so its meaning for multi-cell ranges
        /// is Aspose's.
        /// </summary>
        public virtual object Value
        {
            get => Self.Value;
            set => Self.Value = value;
        }

        public object ValueInCurrencyOrDateFormat
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Each access wraps the Aspose workbook anew, so reference comparisons between results do
        /// not hold.
        /// </summary>
        public virtual XL.IWorkbook Workbook => new Workbook(Self.Worksheet.Workbook);

        public virtual XL.IWorksheet Worksheet => new Worksheet(Self.Worksheet);

        /// <summary>
        /// Only a single-row range reports an outline level; any taller range returns -1 without
        /// looking at the sheet.
        /// </summary>
        public int GroupLevel => RowsCount == 1 ? Self.Worksheet.Cells.Rows[Self.FirstRow].GroupLevel : -1;

        public bool IsHidden
        {
            // A multi-row range always reads as not hidden.
            get => RowsCount == 1 && Self.Worksheet.Cells.Rows[Self.FirstRow].IsHidden;
            set
            {
                // Multi-row ranges are left untouched, so setting IsHidden on them does nothing.
                if (RowsCount == 1)
                    Self.Worksheet.Cells.Rows[Self.FirstRow].IsHidden = value;
            }
        }

        /// <summary>
        /// The sheet is activated first so that the selection applies to the visible sheet.
        /// </summary>
        public void Activate()
        {
            Worksheet.Activate();
            // Aspose takes a start cell plus row and column counts here, not end indices; the
            // final true replaces any earlier selection.
            Self.Worksheet.SelectRange(Self.FirstRow, Self.FirstColumn, RowsCount, ColumnsCount, true);
        }

        public void AddComment(object comment) => throw new NotImplementedException();

        public void AddCommentWithHeader(object header, object body) => throw new NotImplementedException();
        
        /// <summary>
        /// Builds one new conditional-format collection on the sheet per call, scoped to exactly
        /// this range, so repeated calls add separate entries rather than growing one.
        /// </summary>
        private XL.IFormatCondition AddConditionalFormat(XL.FormatConditionType type, XL.FormatConditionOperator? op, string formula1, string formula2 = null)
        {
            // Add returns the index of the new collection, which is used to fetch it back.
            var conditionalCount = Self.Worksheet.ConditionalFormattings.Add();
            var conditionalFormatting = Self.Worksheet.ConditionalFormattings[conditionalCount];

            // Converts to Aspose's 0-based inclusive area, for example B2:D5 becomes rows 1 to 4
            // and columns 1 to 3.
            var cellArea = ASP.CellArea.CreateCellArea(
                Self.FirstRow,
                Self.FirstColumn,
                Self.FirstRow + Self.RowCount - 1,
                Self.FirstColumn + Self.ColumnCount - 1);

            conditionalFormatting.AddArea(cellArea);
            
            // With an operator, both formulas go in through Aspose's four-argument AddCondition,
            // and the returned index locates the new condition.
            if (op.HasValue)
            {
                var conditionIndex = conditionalFormatting.AddCondition(type.ToAspose(), op.Value.ToAspose(), formula1, formula2);
                return new FormatCondition(conditionalFormatting[conditionIndex]);
            }

            // Without an operator, only the type is given and the formulas are assigned
            // afterwards; Formula2 is set only when supplied.
            var index = conditionalFormatting.AddCondition(type.ToAspose());
            var condition = conditionalFormatting[index];
            condition.Formula1 = formula1;
            if (formula2 != null)
                condition.Formula2 = formula2;
            return new FormatCondition(condition);
        }

        /// <summary>
        /// Passes no operator, so the condition is built through the type-only branch with just
        /// Formula1.
        /// </summary>
        public XL.IFormatCondition AddFormatConditionExpression(string formula) =>
            AddConditionalFormat(XL.FormatConditionType.Expression, null, formula);

        public XL.IFormatCondition AddFormatCondition(XL.FormatConditionType type, XL.FormatConditionOperator? op, string formula1, string formula2 = null) =>
            AddConditionalFormat(type, op, formula1, formula2);

        /// <summary>
        /// Existing hyperlinks on this range are deleted before the new one is added, so at most
        /// one link is left from this call.
        /// </summary>
        public void AddHyperlink(string address, string screenTip = null, string textToDisplay = null)
        {
            // Remove all existing hyperlinks
            foreach (var hl in Self.Hyperlinks)
                hl.Delete();

            // The area is given as top-left and bottom-right relative addresses. For B2:D5,
            // Resize(1,1) gives B2, and Offset(3,2) of that single cell gives D5.
            Self.Worksheet.Hyperlinks.Add(
                Resize(1, 1).GetAddress(false, false, false, false),
                Resize(1, 1).Offset(RowsCount - 1, ColumnsCount - 1).GetAddress(false, false, false, false),
                address,
                textToDisplay,
                screenTip);
        }

        /// <summary>
        ///     Add a defined name to a workbook
        /// </summary>
        /// <param name="name">The name of the new defined name</param>
        /// <param name="overrideExistingName">If the name already exists, change the defined name? Defaults to false</param>
        public void AddNameToWorkbookScope(string name, bool overrideExistingName = false) =>
            Workbook.AddName(name, this, overrideExistingName);
        
        /// <summary>
        /// Prefixing the sheet name makes Aspose scope the name to this sheet; on sheet Data with
        /// name Total the stored name is Data!Total.
        /// </summary>
        public void AddNameToWorksheetScope(string name) =>
            Self.Worksheet.Cells.CreateRange(GetAddress(false, false)).Name = Worksheet.Name + "!" + name;

        public void AddThreadedComment(object comment) => throw new NotImplementedException("Use a single cell instead of a Range of cells");

        public void AddThreadedComment(string comment, string authorName) => throw new NotImplementedException("Use a single cell instead of a Range of cells");

        public void InsertThreadedComment(XL.IThreadedComment comment) => throw new NotImplementedException("Use a single cell instead of a Range of cells");

        public List<XL.IThreadedComment> GetThreadedComments() => throw new NotImplementedException("Use a single cell instead of a Range of cells");

        /// <summary>
        /// Every call adds a new list validation to the sheet's collection covering this range's
        /// 0-based inclusive area; Formula1 holds the list source.
        /// </summary>
        public void AddValidationList(string formula)
        {
            var validationColl = Self.Worksheet.Validations;
            var area = new ASP.CellArea
            {
                StartRow = Self.FirstRow,
                StartColumn = Self.FirstColumn,
                EndRow = Self.FirstRow + Self.RowCount - 1,
                EndColumn = Self.FirstColumn + Self.ColumnCount - 1
            };
            // Add returns the new validation's index, which is then used to fetch it for
            // configuring.
            var validation = validationColl[validationColl.Add(area)];
            validation.Type = ASP.ValidationType.List;
            validation.Formula1 = formula;
        }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorder(XL.BorderIndex index, XL.LineStyle style = XL.LineStyle.Continous,
            XL.Weight weight = XL.Weight.Thin, Color? color = null)
        {
            // The style and weight are mapped to an Aspose border type through a wrapper around
            // the top-left cell.
            var cell = new Cell(Cell);

            var cellBorderType = cell.GetCellBorderType(style, weight);

            // Every StyleBorders entry whose value matches that border type is applied with the
            // newer overload, so a type with no matching entry applies nothing.
            foreach (var kvp in Border.StyleBorders)
            {
                if (kvp.Value == cellBorderType)
                    ApplyBorder(index, kvp.Key, color);
            }
        }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorders(XL.BorderIndex[] indexes, XL.LineStyle style = XL.LineStyle.Continous,
            XL.Weight weight = XL.Weight.Thin, Color? color = null)
        {
            foreach (var index in indexes)
                ApplyBorder(index, style, weight, color);
        }

        /// <summary>
        /// Draws one edge of the rectangle by applying the border only to the cells along that
        /// edge; each cell must be the concrete Cell wrapper for the cast in the loop below.
        /// </summary>
        public void ApplyBorder(XL.BorderIndex index, XL.LineWeightStyle lineWeightStyle, System.Drawing.Color? color)
        {
            XL.IRange range;
            if (index == XL.BorderIndex.Top)
            {
                // Top edge: the first row across all columns.
                range = Resize(1, ColumnsCount);
            }
            else if (index == XL.BorderIndex.Right)
            {
                // Right edge: the last column, for example B2:D5 gives D2:D5.
                range = ChangeColumns(Column + ColumnsCount - 1);
            }
            else if (index == XL.BorderIndex.Bottom)
            {
                // Bottom edge: the last row, for example B2:D5 gives B5:D5.
                range = ChangeRows(Row + RowsCount - 1);
            }
            else if (index == XL.BorderIndex.Left)
            {
                // Left edge: the first column down all rows.
                range = Resize(RowsCount, 1);
            }
            else
            {
                // Only the four outer edges are handled; inner or diagonal indexes throw.
                throw new ArgumentException($"The border index {index} is not supported at the Range level");
            }

            // A missing colour defaults to black.
            foreach (Cell cell in range.GetCells())
                cell.ApplyBorder(index, lineWeightStyle, color ?? System.Drawing.Color.Black);
        }

        /// <summary>
        /// Applies each listed edge in order, resolving a missing colour to black before each call.
        /// </summary>
        public void ApplyBorders(XL.BorderIndex[] indexes, XL.LineWeightStyle lineWeightStyle, System.Drawing.Color? color = null)
        {
            foreach (var index in indexes)
                ApplyBorder(index, lineWeightStyle, color ?? System.Drawing.Color.Black);
        }
        
        public void ApplyBorders(XL.IRange source) => throw new NotImplementedException();

        /// <summary>
        /// The pattern and colour are set on each cell separately.
        /// </summary>
        public void ApplyInteriorPattern(XL.InteriorPattern type, System.Drawing.Color color) =>
            GetCells().ToList().ForEach(c => c.ApplyInteriorPattern(type, color));

        /// <summary>
        ///     Autofit row height and column width
        /// </summary>
        public void AutoFit()
        {
            // Aspose takes 0-based inclusive indices, for example rows 2 to 4 (1-based) become 1
            // to 3.
            Self.Worksheet.AutoFitRows(Self.FirstRow, Self.FirstRow + Self.RowCount - 1);
            Self.Worksheet.AutoFitColumns(Self.FirstColumn, Self.FirstColumn + Self.ColumnCount - 1);
        }

        /// <summary>
        /// Recalculates cell by cell, in GetCells order.
        /// </summary>
        public void Calculate() => GetCells().ToList().ForEach(c => c.Calculate());

        /// <summary>
        /// Keeps this range's rows and swaps in new 1-based inclusive columns.
        /// </summary>
        public XL.IRange ChangeColumns(int startColumnIndex, int endColumnIndex) =>
            Worksheet.GetRange(Row, startColumnIndex, Row + RowsCount - 1, endColumnIndex);

        public XL.IRange ChangeColumns(int columnIndex) =>
            Worksheet.GetRange(Row, columnIndex, Row + RowsCount - 1, columnIndex);

        /// <summary>
        /// Keeps this range's columns and swaps in new 1-based inclusive rows.
        /// </summary>
        public XL.IRange ChangeRows(int startRowIndex, int endRowIndex) =>
            Worksheet.GetRange(startRowIndex, Column, endRowIndex, Column + ColumnsCount - 1);

        public XL.IRange ChangeRows(int rowIndex) => Worksheet.GetRange(rowIndex, Column, rowIndex, Column + ColumnsCount - 1);
        
        /// <summary>
        ///     Deletes contents of the range
        /// </summary>
        /// <param name="usePutValue">
        ///    Unused. Only provided for consistency with Excel.
        /// </param>
        public void ClearContents(bool usePutValue = false) =>
            Self.Worksheet.Cells.ClearContents(Self.FirstRow, Self.FirstColumn, Self.FirstRow + Self.RowCount - 1, Self.FirstColumn + Self.ColumnCount - 1);

        /// <summary>
        /// Copying without a destination is not offered here; Copy(destinationRange) and Paste with
        /// a copyRange give the supported paths.
        /// </summary>
        public void Copy() => throw new NotImplementedException("Use Aspose.Cell.Paste() and declare copyRange as the range to copy");

        public void Cut() => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// Maps Direction.Down and Direction.Right onto the matching cut-and-paste direction; any
        /// other direction throws before anything moves.
        /// </summary>
        public void Cut(XL.IRange pasteRange, XL.Direction direction)
        {
            var dir = direction == XL.Direction.Down ? XL.CutPasteDirection.Down
                : direction == XL.Direction.Right ? XL.CutPasteDirection.Right
                : throw new ArgumentException("direction must be \"Down\" or \"Right\"");

            Cut(pasteRange, dir);
        }

        /// <summary>
        /// Compares full addresses, including workbook and sheet, so cutting onto the same range in
        /// another sheet still proceeds.
        /// </summary>
        public void Cut(XL.IRange destinationRange, XL.CutPasteDirection direction)
        {
            // Make sure the copy range is different from that being pasted
            if (GetAddress(true, true, true, true) == destinationRange.GetAddress(true, true, true, true))
                return;

            // The shift moves existing cells at the destination right or down to make room.
            var shift = direction == XL.CutPasteDirection.Right
                ? ASP.ShiftType.Right
                : direction == XL.CutPasteDirection.Down
                ? ASP.ShiftType.Down
                : throw new ArgumentOutOfRangeException(nameof(direction), direction, "Invalid CutPasteDirection");;
            
            // The destination sheet is taken from either wrapper type; any other IRange
            // implementation fails the cast to Cell.
            var sheet = (destinationRange as Range)?.Self.Worksheet ?? ((Cell) destinationRange).Self.Worksheet;
            // Destination row and column are turned from 1-based to 0-based for InsertCutCells.
            sheet.Cells.InsertCutCells(Self, destinationRange.Row - 1, destinationRange.Column - 1, shift);
        }

        /// <summary>
        /// Moves the cells within this range's own worksheet, using only the destination's top-left
        /// row and column, for example a destination at C10 gives row 9 and column 2.
        /// </summary>
        public void Cut(XL.IRange destinationRange)
        {
            var sourceArea = ASP.CellArea.CreateCellArea(
                Self.FirstRow,
                Self.FirstColumn,
                Self.FirstRow + Self.RowCount - 1,
                Self.FirstColumn + Self.ColumnCount - 1);

            Self.Worksheet.Cells.MoveRange(sourceArea, destinationRange.Row - 1, destinationRange.Column - 1);
        }

        /// <summary>
        /// Resolves the Aspose target range, either directly from a Range wrapper or by rebuilding
        /// it from a Cell's sheet and relative address, and then copies this range into it.
        /// </summary>
        public void Copy(XL.IRange destinationRange) =>
            ((destinationRange as Range)?.Self
            ?? ((Cell) destinationRange).Self.Worksheet.Cells.CreateRange(
                destinationRange.GetAddress(true, true, false, false)))
            .Copy(Self);

        /// <summary>
        /// Only Up and Left map to an Aspose shift; any other direction throws before deleting.
        /// </summary>
        public void Delete(XL.Direction direction = XL.Direction.Up)
        {
            var shiftDirection = direction switch
            {
                XL.Direction.Up => ASP.ShiftType.Up,
                XL.Direction.Left => ASP.ShiftType.Left,
                _ => throw new ArgumentException("You can only set shift direction to Up or Left")
            };

            Self.Worksheet.Cells.DeleteRange(
                Self.FirstRow,
                Self.FirstColumn,
                Self.FirstRow + Self.RowCount - 1,
                Self.FirstColumn + Self.ColumnCount - 1,
                shiftDirection);
        }

        public void DeleteComment() => throw new NotImplementedException();

        /// <summary>
        /// Removing areas is skipped when the sheet has no conditional formats; RemoveArea takes
        /// row and column counts rather than end indices.
        /// </summary>
        public void DeleteFormatConditions()
        {
            var conditionalFormattings = Self.Worksheet.ConditionalFormattings;
            if (conditionalFormattings.Any())
            {
                conditionalFormattings.RemoveArea(Self.FirstRow, Self.FirstColumn, Self.RowCount, Self.ColumnCount);
            }
        }
        public IEnumerable<XL.IRange> EnumerableIntersection(XL.IRange otherRange) => throw new NotImplementedException();
        public object FillDown() => throw new NotImplementedException();

        public void FreezePanes(bool freeze) => throw new NotImplementedException("Use Aspose.Cells");

        /// <summary>
        /// Formats the Aspose address together with the workbook's full name and the sheet name, as
        /// the flags request.
        /// </summary>
        public string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, bool external = false,
            bool includeWorksheetName = false) => Helper.GetAddress(Self.Address, Workbook.FullName, Worksheet.Name, rowAbsolute, columnAbsolute, external, includeWorksheetName);

        public XL.IRange GetBlankCells() => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// Lazily yields single cells in row-major order; for B2:C3 the order is B2, C2, B3, C3,
        /// each fetched by 1-based coordinates.
        /// </summary>
        public IEnumerable<XL.IRange> GetCells()
        {
            for (var rowOffset = 0; rowOffset < Self.RowCount; rowOffset++)
                for (var columnOffset = 0; columnOffset < Self.ColumnCount; columnOffset++)
                    yield return Worksheet.GetCell(Row + rowOffset, Column + columnOffset);
        }

        public XL.IRange GetConstantCells() => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// A cell counts as blank only when it has no value and no formula, so a formula returning
        /// nothing is not blank.
        /// </summary>
        public IEnumerable<XL.IRange> GetEnumerableBlankCells()
        {
            foreach (var cell in GetCells())
            {
                if (cell.Value == null && !cell.HasFormula)
                    yield return cell;
            }
        }

        public IEnumerable<XL.IRange> GetEnumerableCommentCells()
        {
            foreach (var cell in GetCells())
            {
                if (cell.HasComment())
                    yield return cell;
            }
        }

        /// <summary>
        /// Constant cells are those holding a value without a formula, the complement of formula
        /// cells among non-blank ones.
        /// </summary>
        public IEnumerable<XL.IRange> GetEnumerableConstantCells()
        {
            foreach (var cell in GetCells())
            {
                if (!cell.HasFormula && cell.Value != null)
                    yield return cell;
            }
        }

        /// <summary>
        /// Iterates the Aspose range directly rather than GetCells and wraps each matching Aspose
        /// cell in a new Cell.
        /// </summary>
        public IEnumerable<XL.IRange> GetEnumerableErrorCells()
        {
            foreach (ASP.Cell cell in this.Self)
            {
                // Either Aspose signal, the value type or the error-value flag, marks the cell as
                // an error.
                if (cell.Type == ASP.CellValueType.IsError || cell.IsErrorValue)
                    yield return new Cell(cell);
            }
        }

        public IEnumerable<XL.IRange> GetEnumerableFormulaCells()
        {
            foreach (var cell in GetCells())
            {
                if (cell.HasFormula)
                    yield return cell;
            }
        }

        public XL.IRange GetErrorCells() => throw new NotImplementedException("Not supported by Aspose");

        public XL.IRange GetFormulaCells() => throw new NotImplementedException("Not supported by Aspose");


        /// <summary>
        /// Treats a range taller than the used rows as whole columns and groups those columns;
        /// otherwise a range wider than the used columns is grouped by rows. A range that exceeds
        /// neither is left ungrouped.
        /// </summary>
        [Obsolete("Use group from the Worksheet level instead")]
        public void Group()
        {
            if (RowsCount > Self.Worksheet.Cells.LastCell.Row)
            {
                // Column - 1 turns the 1-based column into Aspose's 0-based index, for example A:B
                // groups columns 0 to 1.
                Self.Worksheet.Cells.GroupColumns(Column - 1, Column - 1 + ColumnsCount - 1);
            }
            else if (ColumnsCount > Self.Worksheet.Cells.LastCell.Column)
            {
                Self.Worksheet.Cells.GroupRows(Row - 1, Row - 1 + RowsCount - 1);
            }
        }

        public bool HasComment() => throw new NotImplementedException("Use Aspose.Cells");

        public bool HasDataValidation() => throw new NotImplementedException("Use Aspose.Cells");

        public bool HasThreadedComment() => throw new NotImplementedException("Use Aspose.Cells");

        public void HideDetail() => throw new NotImplementedException("Use Aspose.Cells");

        public void InsertRange(XL.Direction direction) =>
            throw new NotImplementedException("Use InsertRow or InsertColumn at the Worksheet level");
        /// <summary>
        /// Both sides must be Range wrappers, and the Aspose Intersect result is wrapped as is.
        /// </summary>
        public XL.IRange Intersection(XL.IRange otherRange) =>
            otherRange is Range aspoRange
                ? new Range(Self.Intersect(aspoRange.Self))
                : throw new NotImplementedException("Cannot intersect IRanges that are not of the same type");

        /// <summary>
        /// Checks only the part of the range that lies within the sheet's used area; anything past
        /// the last used cell counts as empty without being read.
        /// </summary>
        public bool IsEmpty()
        {
            // FirstRow + RowCount is the 1-based last row, for example FirstRow 4 and RowCount 3
            // give row 7.
            var lastRow = Self.FirstRow + Self.RowCount;
            var lastCol = Self.FirstColumn + Self.ColumnCount;
            var lastCell = Worksheet.GetLastCell();
            // Clamping to the last used cell keeps the scan inside the used area, for example row
            // 7 with last used row 5 becomes 5.
            if (lastRow > lastCell.Row) lastRow = lastCell.Row;
            if (lastCol > lastCell.Column) lastCol = lastCell.Column;
            // When the clamped end falls before the 1-based start, the range lies wholly outside
            // the used area and is empty.
            if (lastRow < Self.FirstRow + 1 || lastCol < Self.FirstColumn + 1) return true;

            // Every remaining cell must report empty; a single non-empty cell makes the result
            // false.
            return Worksheet.GetRange(Self.FirstRow + 1, Self.FirstColumn + 1, lastRow, lastCol)
                .GetCells().All(c => c.IsEmpty());
        }

        public void Merge() => Self.Merge();

        /// <summary>
        /// Shifts the whole rectangle while keeping its size, for example B2:C3 offset by (1,1)
        /// gives C3:D4.
        /// </summary>
        public XL.IRange Offset(int rowOffset, int columnOffset)
        {
            // The first row and column are floored at 1, while the last row and column are not.
            var newFirstRow = Self.FirstRow + rowOffset + 1 > 0 ? Self.FirstRow + rowOffset + 1 : 1;
            var newFirstColumn = Self.FirstColumn + columnOffset + 1 > 0 ? Self.FirstColumn + columnOffset + 1 : 1;
            // FirstRow + RowsCount is already the 1-based last row, so only the offset is added.
            var newLastRow = Self.FirstRow + RowsCount + rowOffset;
            var newLastColumn = Self.FirstColumn + ColumnsCount + columnOffset;
            return Worksheet.GetRange(newFirstRow, newFirstColumn, newLastRow, newLastColumn);
        }
        /// <summary>
        /// Pastes from copyRange into this range by running one Aspose copy per requested paste
        /// type.
        /// </summary>
        public void Paste(
            bool pasteAll,
            XL.IRange copyRange = null,
            bool pasteAllExceptBorders = false,
            bool pasteAllMergingConditionalFormats = false,
            bool pasteAllUsingSourceTheme = false,
            bool pasteColumnWidths = false,
            bool pasteComments = false,
            bool pasteFormats = false,
            bool pasteFormulas = false,
            bool pasteFormulasAndNumberFormats = false,
            bool pasteValidation = false,
            bool pasteValues = false,
            bool pasteValuesAndNumberFormats = false)
        {
            // A source range is required, since there is no clipboard to read from.
            if (copyRange == null) throw new NotImplementedException("Cannot paste values in Aspose without a copyRange");

            var pasteOptions = new ASP.PasteOptions();
            // The source is looked up by sheet name within this range's own workbook and rebuilt
            // from its address without the sheet name.
            var rangeToCopy = Self.Worksheet.Workbook.Worksheets[copyRange.Worksheet.Name].Cells.CreateRange(copyRange.GetAddress(true, true, false, false));
            var tasks = new List<ASP.PasteType>();
            // PasteType.All covers everything, so the other flags are ignored and only one copy
            // runs.
            if (pasteAll)
            {
                pasteOptions.PasteType = ASP.PasteType.All;
                Self.Copy(rangeToCopy, pasteOptions);
                return;
            }

            if (pasteAllExceptBorders) tasks.Add(ASP.PasteType.AllExceptBorders);
            // These two flags throw before any copy runs, so nothing is pasted when either is set.
            if (pasteAllMergingConditionalFormats) throw new NotImplementedException("Cannot paste all merging conditional formats with Aspose");
            if (pasteAllUsingSourceTheme) throw new NotImplementedException("Cannot paste all using source theme with Aspose");
            if (pasteColumnWidths) tasks.Add(ASP.PasteType.ColumnWidths);
            if (pasteComments) tasks.Add(ASP.PasteType.Comments);
            if (pasteFormats) tasks.Add(ASP.PasteType.Formats);
            if (pasteFormulas) tasks.Add(ASP.PasteType.Formulas);
            if (pasteFormulasAndNumberFormats) tasks.Add(ASP.PasteType.FormulasAndNumberFormats);
            if (pasteValidation) tasks.Add(ASP.PasteType.Validation);
            if (pasteValues) tasks.Add(ASP.PasteType.Values);
            if (pasteValuesAndNumberFormats) tasks.Add(ASP.PasteType.ValuesAndNumberFormats);

            // Each requested type is copied in turn into this range, in the fixed order the flags
            // were checked above.
            foreach (var task in tasks)
            {
                pasteOptions.PasteType = task;
                Self.Copy(rangeToCopy, pasteOptions);
            }
        }

        public void Paste2() => throw new NotImplementedException();

        public void RemoveAllBorders() => throw new NotImplementedException();

        /// <summary>
        /// Borders are removed cell by cell, using the same border list for each.
        /// </summary>
        public void RemoveBorders(XL.BorderIndex[] borders) => GetCells().ToList().ForEach(c => c.RemoveBorders(borders));

        public void RemoveDataValidation() => GetCells().ToList().ForEach(c => c.RemoveDataValidation());

        public void RemoveInteriorColor() => throw new NotImplementedException();

        /// <summary>
        /// Every value is turned into a string and the text is replaced, so a number such as 12
        /// with "1" to "3" becomes the string "32"; null values stay null.
        /// </summary>
        public virtual void Replace(string oldText, string newText) => GetCells().ToList().ForEach(c => c.Value = c.Value?.ToString().Replace(oldText, newText));

        /// <summary>
        /// Keeps the top-left cell and sets a new size, for example B2 resized to (2,3) gives
        /// B2:D3.
        /// </summary>
        public XL.IRange Resize(int rowSize, int columnSize) =>
            Worksheet.GetRange(Row, Column, Row + rowSize - 1, Column + columnSize - 1);

        /// <summary>
        /// Selecting is the same as activating: the sheet is activated and the range becomes its
        /// selection.
        /// </summary>
        public void Select() => Activate();

        /// <summary>
        /// Each cell receives the formula separately.
        /// </summary>
        public void SetArrayFormula(string formula) => GetCells().ToList().ForEach(c => c.SetArrayFormula(formula));

        public void SetCharactersFontBold(int startCharacter, int length) => throw new NotImplementedException("Use on single cell.");

        public void SetDynamicArrayFormula(string formula, bool calculateValue = false) => GetCells().ToList().ForEach(c => c.SetDynamicArrayFormula(formula, false));

        /// <summary>
        /// Calls ShowGroupDetail once per row index and then once per column index of the range,
        /// using Aspose's 0-based indices.
        /// </summary>
        [Obsolete("Use show detail from the Worksheet level instead")]
        public void ShowDetail()
        {
            for (var row = Self.FirstRow; row < Self.FirstRow + Self.RowCount; row++)
            {
                Self.Worksheet.Cells.ShowGroupDetail(true, row);
            }

            for (var col = Self.FirstColumn; col < Self.FirstColumn + Self.ColumnCount; col++)
            {
                Self.Worksheet.Cells.ShowGroupDetail(false, col);
            }
        }

        public void Sort(XL.IRange sortField1, bool ascendingSortOrder1, bool headerInRange, XL.IRange sortField2 = null, bool? ascendingSortOrder2 = null, XL.IRange sortField3 = null, bool? ascendingSortOrder3 = null) => throw new NotImplementedException();

        public override string ToString()
        {
            // With a range present the text is sheet name, "!" and the absolute address, for
            // example Data!$B$2:$C$3.
            return Self == null
                ? base.ToString()
                : Worksheet?.Name + "!" + GetAddress();
        }

        /// <summary>
        /// Ungroups both the rows and the columns covered, each with 0-based inclusive bounds.
        /// </summary>
        public void Ungroup()
        {
            Self.Worksheet.Cells.UngroupRows(Self.FirstRow, Self.FirstRow + RowsCount - 1);
            Self.Worksheet.Cells.UngroupColumns(Self.FirstColumn, Self.FirstColumn + ColumnsCount - 1);
        }

        public XL.IRange Union(XL.IRange otherRange) => throw new NotImplementedException();

        public void UnMerge() => Self.UnMerge();

        /// <summary>
        /// True only when every cell has no fill; it stops at the first filled cell, and an empty
        /// range returns true.
        /// </summary>
        public bool IsInteriorColorNoFill()
        {
            foreach (var cell in GetCells())
            {
                if (!cell.IsInteriorColorNoFill())
                {
                    return false;
                }
            }
            return true;
        }

        public void SetFormula(string formula, bool checkAddIn) => throw new NotImplementedException();
    }
}
