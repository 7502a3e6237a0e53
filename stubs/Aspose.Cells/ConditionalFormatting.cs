// Stands in for Aspose.Cells.ConditionalFormattingCollection, FormatConditionCollection and FormatCondition:
// the conditional formats of a ClosedXML worksheet, grouped by the areas they apply to.
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ClosedXML.Excel;

    public class ConditionalFormattingCollection : IEnumerable<FormatConditionCollection>
    {
        private readonly Worksheet sheet;
        private readonly List<FormatConditionCollection> collections;

        internal ConditionalFormattingCollection(Worksheet sheet)
        {
            this.sheet = sheet;
            // Each ClosedXML format becomes a collection of its own holding one condition, even
            // where formats share their areas, while Aspose.Cells holds all conditions of the same
            // areas in one collection.
            collections = sheet.X.ConditionalFormats.Select(cf => new FormatConditionCollection(sheet, cf)).ToList();
        }

        public int Count => collections.Count;

        public FormatConditionCollection this[int index] => collections[index];

        public int Add()
        {
            collections.Add(new FormatConditionCollection(sheet, null));
            return collections.Count - 1;
        }

        public void RemoveAt(int index)
        {
            collections[index].RemoveAll();
            collections.RemoveAt(index);
        }

        /// <summary>Removes the conditional formats applying to cells of the area.</summary>
        public void RemoveArea(int startRow, int startColumn, int totalRows, int totalColumns)
        {
            // Every collection touching the area is removed whole, cells outside the area
            // included, while Aspose.Cells removes the formats only from the given cells.
            var area = CellArea.CreateCellArea(startRow, startColumn, startRow + totalRows - 1, startColumn + totalColumns - 1);
            foreach (var collection in collections.Where(c => c.Areas.Any(a => Intersects(a, area))).ToList())
            {
                collection.RemoveAll();
                collections.Remove(collection);
            }
        }

        private static bool Intersects(CellArea a, CellArea b) =>
            a.StartRow <= b.EndRow && b.StartRow <= a.EndRow && a.StartColumn <= b.EndColumn && b.StartColumn <= a.EndColumn;

        public IEnumerator<FormatConditionCollection> GetEnumerator() => collections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FormatConditionCollection
    {
        private readonly Worksheet sheet;
        private readonly List<FormatCondition> conditions = new List<FormatCondition>();

        internal FormatConditionCollection(Worksheet sheet, IXLConditionalFormat format)
        {
            this.sheet = sheet;
            if (format != null)
            {
                Areas.AddRange(format.Ranges.Select(r => CellArea.From(r.RangeAddress)));
                conditions.Add(new FormatCondition(sheet, format));
            }
        }

        internal List<CellArea> Areas { get; } = new List<CellArea>();

        public int Count => conditions.Count;

        public int RangeCount => Areas.Count;

        public FormatCondition this[int index] => conditions[index];

        public CellArea GetCellArea(int index) => Areas[index];

        public int AddArea(CellArea area)
        {
            Areas.Add(area);
            conditions.ForEach(c => c.X.Ranges.Add(area.On(sheet.X)));
            return Areas.Count - 1;
        }

        public int AddCondition(FormatConditionType type, OperatorType operatorType, string formula1, string formula2)
        {
            var format = NewFormat();
            switch (type == FormatConditionType.CellValue ? operatorType : OperatorType.None)
            {
                case OperatorType.Between: format.WhenBetween(formula1, formula2); break;
                case OperatorType.NotBetween: format.WhenNotBetween(formula1, formula2); break;
                case OperatorType.Equal: format.WhenEquals(formula1); break;
                case OperatorType.NotEqual: format.WhenNotEquals(formula1); break;
                case OperatorType.GreaterThan: format.WhenGreaterThan(formula1); break;
                case OperatorType.LessThan: format.WhenLessThan(formula1); break;
                case OperatorType.GreaterOrEqual: format.WhenEqualOrGreaterThan(formula1); break;
                case OperatorType.LessOrEqual: format.WhenEqualOrLessThan(formula1); break;
                // Types without a case in Start throw NotSupportedException, so color scales, data
                // bars, icon sets, top-ten, begins-with and similar conditions, which Aspose.Cells
                // can add, fail here; the operator is read only for CellValue.
                default: return Add(Start(format, type, formula1));
            }
            return Add(format);
        }

        public int AddCondition(FormatConditionType type)
        {
            return Add(Start(NewFormat(), type, null));
        }

        public void RemoveCondition(int index)
        {
            sheet.X.ConditionalFormats.Remove(cf => cf == conditions[index].X);
            conditions.RemoveAt(index);
        }

        internal void RemoveAll()
        {
            foreach (var condition in conditions)
            {
                sheet.X.ConditionalFormats.Remove(cf => cf == condition.X);
            }
            conditions.Clear();
        }

        private IXLConditionalFormat NewFormat()
        {
            if (Areas.Count == 0)
            {
                throw new CellsException("A conditional format needs an area first.");
            }
            var format = Areas[0].On(sheet.X).AddConditionalFormat();
            Areas.Skip(1).ToList().ForEach(a => format.Ranges.Add(a.On(sheet.X)));
            return format;
        }

        private static IXLConditionalFormat Start(IXLConditionalFormat format, FormatConditionType type, string formula)
        {
            switch (type)
            {
                case FormatConditionType.ContainsBlanks: format.WhenIsBlank(); break;
                case FormatConditionType.NotContainsBlanks: format.WhenNotBlank(); break;
                case FormatConditionType.ContainsErrors: format.WhenIsError(); break;
                case FormatConditionType.NotContainsErrors: format.WhenNotError(); break;
                case FormatConditionType.UniqueValues: format.WhenIsUnique(); break;
                case FormatConditionType.DuplicateValues: format.WhenIsDuplicate(); break;
                case FormatConditionType.ContainsText: format.WhenContains(formula ?? "FALSE"); break;
                case FormatConditionType.Expression: format.WhenIsTrue(formula ?? "FALSE"); break;
                default: throw new NotSupportedException("Conditional formats of type " + type + " are not held by this stand-in.");
            }
            return format;
        }

        private int Add(IXLConditionalFormat format)
        {
            conditions.Add(new FormatCondition(sheet, format));
            return conditions.Count - 1;
        }
    }

    public class FormatCondition
    {
        private readonly Worksheet sheet;
        private string text;

        internal FormatCondition(Worksheet sheet, IXLConditionalFormat format)
        {
            this.sheet = sheet;
            X = format;
        }

        internal IXLConditionalFormat X { get; }

        public string Formula1
        {
            get => Formula(1);
            set => SetFormula(1, value);
        }

        public string Formula2
        {
            get => Formula(2);
            set => SetFormula(2, value);
        }

        public string Text
        {
            get => text ?? (X.ConditionalFormatType == XLConditionalFormatType.ContainsText ? Formula(1)?.TrimStart('=') : null);
            set
            {
                text = value;
                if (X.ConditionalFormatType == XLConditionalFormatType.ContainsText) SetFormula(1, value);
            }
        }

        public FormatConditionType Type
        {
            get
            {
                switch (X.ConditionalFormatType)
                {
                    case XLConditionalFormatType.CellIs: return FormatConditionType.CellValue;
                    case XLConditionalFormatType.Expression: return FormatConditionType.Expression;
                    case XLConditionalFormatType.ColorScale: return FormatConditionType.ColorScale;
                    case XLConditionalFormatType.DataBar: return FormatConditionType.DataBar;
                    case XLConditionalFormatType.IconSet: return FormatConditionType.IconSet;
                    case XLConditionalFormatType.Top10: return FormatConditionType.Top10;
                    case XLConditionalFormatType.IsUnique: return FormatConditionType.UniqueValues;
                    case XLConditionalFormatType.IsDuplicate: return FormatConditionType.DuplicateValues;
                    case XLConditionalFormatType.ContainsText: return FormatConditionType.ContainsText;
                    case XLConditionalFormatType.NotContainsText: return FormatConditionType.NotContainsText;
                    case XLConditionalFormatType.StartsWith: return FormatConditionType.BeginsWith;
                    case XLConditionalFormatType.EndsWith: return FormatConditionType.EndsWith;
                    case XLConditionalFormatType.IsBlank: return FormatConditionType.ContainsBlanks;
                    case XLConditionalFormatType.NotBlank: return FormatConditionType.NotContainsBlanks;
                    case XLConditionalFormatType.IsError: return FormatConditionType.ContainsErrors;
                    case XLConditionalFormatType.NotError: return FormatConditionType.NotContainsErrors;
                    case XLConditionalFormatType.TimePeriod: return FormatConditionType.TimePeriod;
                    // Any ClosedXML type without a case here reads as AboveAverage, unlike
                    // Aspose.Cells, which reports the actual type.
                    default: return FormatConditionType.AboveAverage;
                }
            }
        }

        public OperatorType Operator
        {
            get
            {
                switch (X.Operator)
                {
                    case XLCFOperator.Between: return OperatorType.Between;
                    case XLCFOperator.NotBetween: return OperatorType.NotBetween;
                    case XLCFOperator.Equal: return OperatorType.Equal;
                    case XLCFOperator.NotEqual: return OperatorType.NotEqual;
                    case XLCFOperator.GreaterThan: return OperatorType.GreaterThan;
                    case XLCFOperator.LessThan: return OperatorType.LessThan;
                    case XLCFOperator.EqualOrGreaterThan: return OperatorType.GreaterOrEqual;
                    case XLCFOperator.EqualOrLessThan: return OperatorType.LessOrEqual;
                    default: return OperatorType.None;
                }
            }
        }

        /// <summary>The format applied when the condition holds; changes to it are written to the workbook.</summary>
        public Style Style
        {
            get
            {
                var style = Style.Read(X.Style, sheet.Workbook);
                style.Changed = s => s.WriteDifferential(X.Style);
                return style;
            }
        }

        private string Formula(int index)
        {
            if (!X.Values.TryGetValue(index, out var formula) || string.IsNullOrEmpty(formula?.Value))
            {
                return null;
            }
            return formula.Value.StartsWith("=") ? formula.Value : "=" + formula.Value;
        }

        private void SetFormula(int index, string value)
        {
            X.Values[index] = new XLFormula { Value = value?.TrimStart('=') ?? string.Empty };
        }
    }

    public enum FormatConditionType
    {
        CellValue = 0, Expression, ColorScale, DataBar, IconSet, Top10, UniqueValues, DuplicateValues, ContainsText,
        NotContainsText, BeginsWith, EndsWith, ContainsBlanks, NotContainsBlanks, ContainsErrors, NotContainsErrors,
        TimePeriod, AboveAverage,
    }

    public enum OperatorType
    {
        None = 0, Between, Equal, GreaterThan, GreaterOrEqual, LessThan, LessOrEqual, NotBetween, NotEqual,
    }
}
