// Stands in for Aspose.Cells.Cell: one ClosedXML cell (0-based row and column): value, formula, style, precedents
// and dependents (read from the formula's references), validation, merged range.
namespace Aspose.Cells
{
    using System;
    using System.Linq;
    using ClosedXML.Excel;

    public class Cell
    {
        internal Cell(Worksheet worksheet, int row, int column)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
        }

        internal IXLCell X => Worksheet.X.Cell(Row + 1, Column + 1);

        public Worksheet Worksheet { get; }

        public int Row { get; }

        public int Column { get; }

        public string Name => X.Address.ToString();

        public object Value
        {
            get => Values.ToObject(Values.Read(X));
            set => PutValue(value);
        }

        public string StringValue => X.GetFormattedString();

        public string Formula
        {
            get => X.HasFormula ? "=" + X.FormulaA1 : null;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    X.Clear(XLClearOptions.Contents);
                }
                else
                {
                    X.FormulaA1 = value.StartsWith("=") ? value.Substring(1) : value;
                }
            }
        }

        public bool IsFormula => X.HasFormula;

        public bool IsArrayFormula => X.HasArrayFormula;

        /// <summary>
        /// Always false here, even for a spilled formula, unlike Aspose.Cells, which reports true
        /// for one.
        /// </summary>
        public bool IsDynamicArrayFormula => false;

        public bool IsTableFormula => false;

        public bool IsErrorValue => Values.Read(X).IsError;

        public CellValueType Type
        {
            get
            {
                var value = Values.Read(X);
                switch (value.Type)
                {
                    case XLDataType.Blank: return CellValueType.IsNull;
                    case XLDataType.Boolean: return CellValueType.IsBool;
                    case XLDataType.Number: return CellValueType.IsNumeric;
                    case XLDataType.Text: return CellValueType.IsString;
                    case XLDataType.Error: return CellValueType.IsError;
                    case XLDataType.DateTime: return CellValueType.IsDateTime;
                    default: return CellValueType.IsUnknown;
                }
            }
        }

        public void PutValue(object value)
        {
            X.Value = Values.ToXL(value);
        }

        public string GetStringValue(CellValueFormatStrategy formatStrategy)
        {
            return formatStrategy == CellValueFormatStrategy.None ? Values.Read(X).ToString() : X.GetFormattedString();
        }

        public void SetFormula(string formula, FormulaParseOptions options)
        {
            Formula = formula;
        }

        public void SetArrayFormula(string arrayFormula, int rowNumber, int columnNumber)
        {
            Worksheet.X.Range(Row + 1, Column + 1, Row + rowNumber, Column + columnNumber).FormulaArrayA1 =
                arrayFormula.StartsWith("=") ? arrayFormula.Substring(1) : arrayFormula;
        }

        /// <summary>
        /// Sets an ordinary single-cell formula and ignores the options and calculateValue, so
        /// nothing spills, unlike Aspose.Cells, which fills the result over the dynamic array's
        /// area.
        /// </summary>
        public void SetDynamicArrayFormula(string arrayFormula, FormulaParseOptions options, bool calculateValue)
        {
            Formula = arrayFormula;
        }

        /// <summary>
        /// Reading the value makes ClosedXML evaluate the formula; the options' calculation monitor
        /// is never called, unlike in Aspose.Cells.
        /// </summary>
        public void Calculate(CalculationOptions options)
        {
            try
            {
                var value = X.Value;
            }
            catch (InvalidOperationException) when (options?.IgnoreError == true)
            {
            }
        }

        public Style GetStyle() => Style.Read(X.Style, Worksheet.Workbook);

        public Style GetStyle(bool checkBorders) => GetStyle();

        /// <summary>
        /// Returns the cell's own style, without the conditional formats that Aspose.Cells folds
        /// into the display style.
        /// </summary>
        public Style GetDisplayStyle() => GetStyle();

        public void SetStyle(Style style)
        {
            style.WriteTo(X.Style, GetStyle());
        }

        public FontSetting Characters(int startIndex, int length)
        {
            return new FontSetting(X.GetRichText().Substring(startIndex, length));
        }

        public void Copy(Cell cell)
        {
            X.CopyFrom(cell.X);
        }

        public Range GetMergedRange()
        {
            if (!X.IsMerged())
            {
                return null;
            }
            var area = X.MergedRange().RangeAddress;
            return new Range(Worksheet, area.FirstAddress.RowNumber - 1, area.FirstAddress.ColumnNumber - 1, area.RowSpan, area.ColumnSpan);
        }

        public Validation GetValidation()
        {
            return Worksheet.Validations.FirstOrDefault(v => v.Areas.Any(a => a.Contains(Row, Column)));
        }

        public FormatConditionCollection[] GetFormatConditions()
        {
            var found = Worksheet.ConditionalFormattings.Where(f => f.Areas.Any(a => a.Contains(Row, Column))).ToArray();
            return found.Length == 0 ? null : found;
        }

        /// <summary>The areas the formula refers to, read from its references.</summary>
        public ReferredAreaCollection GetPrecedents()
        {
            var areas = new ReferredAreaCollection();
            if (X.HasFormula)
            {
                areas.AddRange(References.Parse(X.FormulaA1, Worksheet.Name));
            }
            return areas;
        }

        /// <summary>The formula cells of the workbook whose references hold this cell.</summary>
        public Cell[] GetDependents(bool isAll)
        {
            return Worksheet.Workbook.Worksheets
                .SelectMany(ws => ws.X.CellsUsed(c => c.HasFormula).Select(c => new Cell(ws, c.Address.RowNumber - 1, c.Address.ColumnNumber - 1)))
                .Where(c => c.GetPrecedents().Any(a => !a.IsExternalLink &&
                    string.Equals(a.SheetName, Worksheet.Name, StringComparison.OrdinalIgnoreCase) &&
                    a.StartRow <= Row && Row <= a.EndRow && a.StartColumn <= Column && Column <= a.EndColumn))
                .ToArray();
        }

        public override string ToString() => Worksheet.Name + "!" + Name;
    }

    /// <summary>Stands in for Aspose.Cells.CellValueType.</summary>
    public enum CellValueType
    {
        IsBool = 0,
        IsDateTime = 1,
        IsError = 2,
        IsNull = 3,
        IsNumeric = 4,
        IsString = 5,
        IsUnknown = 6,
    }

    /// <summary>Stands in for Aspose.Cells.CellValueFormatStrategy.</summary>
    public enum CellValueFormatStrategy
    {
        CellStyle = 0,
        DisplayStyle = 1,
        None = 2,
    }

    /// <summary>Stands in for Aspose.Cells.FormulaParseOptions.</summary>
    public class FormulaParseOptions
    {
        public bool CheckAddIn { get; set; }
    }

    /// <summary>Stands in for Aspose.Cells.FontSetting: the font of some characters of a cell's text.</summary>
    public class FontSetting
    {
        internal FontSetting(IXLFormattedText<IXLRichText> characters)
        {
            Font = new Font { Changed = f => f.WriteTo(characters) };
        }

        public Font Font { get; }
    }
}
