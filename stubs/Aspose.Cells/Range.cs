// Stands in for Aspose.Cells.Range: a block of cells of a ClosedXML worksheet (0-based first row and column).
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ClosedXML.Excel;

    public class Range : IEnumerable<Cell>
    {
        internal Range(Worksheet worksheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            Worksheet = worksheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        internal IXLRange X => Worksheet.X.Range(FirstRow + 1, FirstColumn + 1, FirstRow + RowCount, FirstColumn + ColumnCount);

        public Worksheet Worksheet { get; }

        public int FirstRow { get; }

        public int FirstColumn { get; }

        public int RowCount { get; }

        public int ColumnCount { get; }

        public string Address => RowCount == 1 && ColumnCount == 1
            ? X.FirstCell().Address.ToString()
            : X.RangeAddress.ToString();

        public string Name
        {
            // The getter always gives null in this stub, even after a name is set. Aspose.Cells
            // returns the range's name.
            get => null;
            set
            {
                var bang = value.LastIndexOf('!');
                var refersTo = "'" + Worksheet.Name.Replace("'", "''") + "'!" +
                    (RowCount == 1 && ColumnCount == 1 ? X.FirstCell().Address.ToStringFixed() : X.RangeAddress.ToStringFixed());
                if (bang < 0)
                {
                    Worksheet.Workbook.X.DefinedNames.Add(value, refersTo);
                }
                else
                {
                    var sheet = Worksheet.Workbook.Worksheets[value.Substring(0, bang).Trim('\'')] ?? Worksheet;
                    sheet.X.DefinedNames.Add(value.Substring(bang + 1), refersTo);
                }
            }
        }

        public object Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1)
                {
                    return new Cell(Worksheet, FirstRow, FirstColumn).Value;
                }
                var values = new object[RowCount, ColumnCount];
                for (var r = 0; r < RowCount; r++)
                    for (var c = 0; c < ColumnCount; c++)
                        values[r, c] = new Cell(Worksheet, FirstRow + r, FirstColumn + c).Value;
                return values;
            }
            set => X.Value = Values.ToXL(value);
        }

        public double ColumnWidth
        {
            get => Worksheet.Cells.GetColumnWidth(FirstColumn);
            set => Worksheet.X.Columns(FirstColumn + 1, FirstColumn + ColumnCount).Width = value;
        }

        public double RowHeight
        {
            get => Worksheet.Cells.GetRowHeight(FirstRow);
            set => Worksheet.X.Rows(FirstRow + 1, FirstRow + RowCount).Height = value;
        }

        public Range EntireColumn => new Range(Worksheet, 0, FirstColumn, XLHelper.MaxRowNumber, ColumnCount);

        public Range EntireRow => new Range(Worksheet, FirstRow, 0, RowCount, XLHelper.MaxColumnNumber);

        public Hyperlink[] Hyperlinks => Worksheet.Hyperlinks
            .Where(h => FirstRow <= h.Area.StartRow && h.Area.StartRow < FirstRow + RowCount &&
                        FirstColumn <= h.Area.StartColumn && h.Area.StartColumn < FirstColumn + ColumnCount)
            .ToArray();

        public Cell GetCellOrNull(int row, int column)
        {
            var cell = Worksheet.X.Cell(FirstRow + row + 1, FirstColumn + column + 1);
            return cell.IsEmpty(XLCellsUsedOptions.All) ? null : new Cell(Worksheet, FirstRow + row, FirstColumn + column);
        }

        public void Merge() => X.Merge();

        public void UnMerge() => X.Unmerge();

        /// <summary>Copies all of the source range (values, formulas shifted, formats) here.</summary>
        public void Copy(Range range)
        {
            range.X.CopyTo(Worksheet.X.Cell(FirstRow + 1, FirstColumn + 1));
        }

        public void Copy(Range range, PasteOptions options)
        {
            switch (options.PasteType)
            {
                case PasteType.Values:
                    EachPair(range, (from, to) => to.Value = Values.Read(from));
                    break;
                case PasteType.Formulas:
                    EachPair(range, (from, to) =>
                    {
                        if (from.HasFormula) to.FormulaR1C1 = from.FormulaR1C1; else to.Value = from.Value;
                    });
                    break;
                case PasteType.Formats:
                    EachPair(range, (from, to) => to.Style = from.Style);
                    break;
                case PasteType.ValuesAndNumberFormats:
                    EachPair(range, (from, to) =>
                    {
                        to.Value = Values.Read(from);
                        to.Style.NumberFormat.Format = from.Style.NumberFormat.Format;
                    });
                    break;
                case PasteType.FormulasAndNumberFormats:
                    EachPair(range, (from, to) =>
                    {
                        if (from.HasFormula) to.FormulaR1C1 = from.FormulaR1C1; else to.Value = from.Value;
                        to.Style.NumberFormat.Format = from.Style.NumberFormat.Format;
                    });
                    break;
                case PasteType.ColumnWidths:
                    for (var c = 0; c < range.ColumnCount; c++)
                        Worksheet.X.Column(FirstColumn + c + 1).Width = range.Worksheet.X.Column(range.FirstColumn + c + 1).Width;
                    break;
                // Comments, Validation and AllExceptBorders also land here and copy everything,
                // borders included. Aspose.Cells pastes only the comments, only the validation, or
                // all but the borders.
                default:
                    Copy(range);
                    break;
            }
        }

        private void EachPair(Range source, Action<IXLCell, IXLCell> copy)
        {
            for (var r = 0; r < source.RowCount; r++)
                for (var c = 0; c < source.ColumnCount; c++)
                    copy(source.Worksheet.X.Cell(source.FirstRow + r + 1, source.FirstColumn + c + 1),
                         Worksheet.X.Cell(FirstRow + r + 1, FirstColumn + c + 1));
        }

        public Range Intersect(Range range)
        {
            var top = Math.Max(FirstRow, range.FirstRow);
            var left = Math.Max(FirstColumn, range.FirstColumn);
            var bottom = Math.Min(FirstRow + RowCount, range.FirstRow + range.RowCount);
            var right = Math.Min(FirstColumn + ColumnCount, range.FirstColumn + range.ColumnCount);
            return range.Worksheet != Worksheet || top >= bottom || left >= right
                ? null
                : new Range(Worksheet, top, left, bottom - top, right - left);
        }

        public IEnumerator<Cell> GetEnumerator() =>
            X.CellsUsed(XLCellsUsedOptions.All)
                .Select(c => new Cell(Worksheet, c.Address.RowNumber - 1, c.Address.ColumnNumber - 1))
                .ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stands in for Aspose.Cells.PasteOptions.</summary>
    public class PasteOptions
    {
        public PasteType PasteType { get; set; }
    }

    /// <summary>Stands in for Aspose.Cells.PasteType.</summary>
    public enum PasteType
    {
        All = 0,
        AllExceptBorders = 1,
        ColumnWidths = 2,
        Comments = 3,
        Formats = 4,
        Formulas = 5,
        FormulasAndNumberFormats = 6,
        Validation = 7,
        Values = 8,
        ValuesAndNumberFormats = 9,
    }

    /// <summary>Stands in for Aspose.Cells.ShiftType.</summary>
    public enum ShiftType
    {
        Down = 0,
        Left = 1,
        None = 2,
        Right = 3,
        Up = 4,
    }

    /// <summary>Stands in for Aspose.Cells.CellArea (0-based, ends included).</summary>
    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public static CellArea CreateCellArea(int startRow, int startColumn, int endRow, int endColumn) =>
            new CellArea { StartRow = startRow, StartColumn = startColumn, EndRow = endRow, EndColumn = endColumn };

        internal static CellArea From(IXLRangeAddress a) => CreateCellArea(a.FirstAddress.RowNumber - 1,
            a.FirstAddress.ColumnNumber - 1, a.LastAddress.RowNumber - 1, a.LastAddress.ColumnNumber - 1);

        internal bool Contains(int row, int column) =>
            StartRow <= row && row <= EndRow && StartColumn <= column && column <= EndColumn;

        internal IXLRange On(IXLWorksheet sheet) => sheet.Range(StartRow + 1, StartColumn + 1, EndRow + 1, EndColumn + 1);
    }

    /// <summary>Stands in for Aspose.Cells.ReferredArea: an area a formula or name refers to.</summary>
    public class ReferredArea
    {
        public bool IsExternalLink { get; set; }

        public string SheetName { get; set; }

        public int StartRow { get; set; }

        public int StartColumn { get; set; }

        public int EndRow { get; set; }

        public int EndColumn { get; set; }
    }

    /// <summary>Stands in for Aspose.Cells.ReferredAreaCollection.</summary>
    public class ReferredAreaCollection : List<ReferredArea>
    {
    }
}
