// Part of the Excel stand-in (Microsoft.Office.Interop.Excel): conditional formats, data validation, hyperlinks,
// page setup, outline and tab colour, kept as set; nothing is evaluated or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class FormatConditionsClass : FormatConditions
    {
        private readonly RangeClass _range;

        public FormatConditionsClass(RangeClass range)
        {
            _range = range;
        }

        private IEnumerable<FormatConditionClass> Mine =>
            _range.Sheet.Conditions.Where(f => f.Range.AreaList.Any(a => _range.AreaList.Any(b =>
                a.r1 <= b.r2 && b.r1 <= a.r2 && a.c1 <= b.c2 && b.c1 <= a.c2)));

        public int Count => Mine.Count();

        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null,
            object String = null, object TextOperator = null, object DateOperator = null, object ScopeType = null)
        {
            // TextOperator, DateOperator and ScopeType are dropped here. Excel uses them, for
            // example to choose how an xlTextString condition compares its String.
            var condition = new FormatConditionClass(_range, (int)Type,
                Indexed<object>.IsMissing(Operator) ? 0 : Convert.ToInt32(Operator),
                Formula1 as string, Formula2 as string, String as string);
            _range.Sheet.Conditions.Add(condition);
            return condition;
        }

        /// <summary>By 1-based position; Excel's error when there is no such condition.</summary>
        public dynamic Item(object Index) =>
            Mine.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw A1.Error("No format condition " + Index);

        public void Delete()
        {
            foreach (var condition in Mine.ToList())
            {
                condition.Delete();
            }
        }

        public IEnumerator GetEnumerator() => Mine.ToList().GetEnumerator();
    }

    public class FormatConditionClass : FormatCondition
    {
        private readonly CellData _format = new CellData();

        public FormatConditionClass(RangeClass range, int type, int @operator, string formula1, string formula2, string text)
        {
            Range = range;
            Type = type;
            Operator = @operator;
            Formula1 = formula1;
            Formula2 = formula2;
            Text = text;
            var own = new WorksheetClass(range.Sheet.Book, "");
            own.CellMap[(1, 1)] = _format;
            FormatRange = new RangeClass(own, 1, 1, 1, 1);
        }

        internal RangeClass Range { get; }
        private RangeClass FormatRange { get; }
        public Font Font => new FontClass(FormatRange);
        public Interior Interior => new InteriorClass(FormatRange);
        public Borders Borders => new BordersClass(FormatRange);
        public string Formula1 { get; }
        public string Formula2 { get; }
        public int Type { get; }
        public int Operator { get; }
        public string Text { get; }

        public void Delete() => Range.Sheet.Conditions.Remove(this);
    }

    public class ValidationClass : Validation
    {
        private readonly RangeClass _range;

        public ValidationClass(RangeClass range)
        {
            _range = range;
        }

        /// <summary>Excel's error when the cell has no validation.</summary>
        public int Type => _range.Sheet.Get(_range.Row, _range.Column)?.ValidationType ?? throw A1.Error("The cell has no data validation.");

        /// <summary>
        /// Only the type and Formula1 are kept in this stub. Excel also stores AlertStyle, Operator
        /// and Formula2, such as the upper bound of a between rule.
        /// </summary>
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            foreach (var (row, column) in _range.Addresses())
            {
                var cell = _range.Sheet.GetOrAdd(row, column);
                cell.ValidationType = (int)Type;
                cell.ValidationFormula = Formula1 as string;
            }
        }

        public void Delete()
        {
            foreach (var (row, column) in _range.UsedAddresses())
            {
                _range.Sheet.Get(row, column).ValidationType = null;
            }
        }
    }

    /// <summary>The hyperlinks of a range's cells (one per cell, as the stand-in keeps them).</summary>
    public class HyperlinksClass : Hyperlinks
    {
        private readonly RangeClass _range;

        public HyperlinksClass(RangeClass range)
        {
            _range = range;
        }

        private List<HyperlinkClass> Mine => _range.UsedAddresses().Select(a => _range.Sheet.Get(a.row, a.column))
            .Where(c => c.Hyperlink != null).Select(c => new HyperlinkClass(c)).ToList();

        public int Count => Mine.Count;

        public Hyperlink this[object Index] => Mine.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw A1.Error("No hyperlink " + Index);

        public void Delete() => Mine.ForEach(h => h.Delete());

        /// <summary>
        /// SubAddress and ScreenTip are ignored in this stub. Excel stores them on the hyperlink as
        /// a place inside the document and as the hover text.
        /// </summary>
        public dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            var range = (RangeClass)Anchor;
            var cell = range.Sheet.GetOrAdd(range.Row, range.Column);
            cell.Hyperlink = Address;
            if (TextToDisplay is string text)
            {
                range.Value = text;
            }
            return new HyperlinkClass(cell);
        }

        private class HyperlinkClass : Hyperlink
        {
            private readonly CellData _cell;

            public HyperlinkClass(CellData cell)
            {
                _cell = cell;
            }

            public string Address { get => _cell.Hyperlink; set => _cell.Hyperlink = value; }

            public void Delete() => _cell.Hyperlink = null;
        }
    }

    public class PageSetupClass : PageSetup
    {
        public PageSetupClass(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
        public double BottomMargin { get; set; } = 54;
        public double TopMargin { get; set; } = 54;
        public double RightMargin { get; set; } = 50.4;
        public double LeftMargin { get; set; } = 50.4;
        public double FooterMargin { get; set; } = 21.6;
        public double HeaderMargin { get; set; } = 21.6;
        public string PrintArea { get; set; } = "";
        public string PrintTitleRows { get; set; } = "";
        public dynamic FitToPagesWide { get; set; } = 1;
        public dynamic FitToPagesTall { get; set; } = 1;
        public dynamic Zoom { get; set; } = 100;
        public string LeftHeader { get; set; } = "";
        public string CenterHeader { get; set; } = "";
        public string RightHeader { get; set; } = "";
        public string LeftFooter { get; set; } = "";
        public string CenterFooter { get; set; } = "";
        public string RightFooter { get; set; } = "";
    }

    public class TabClass : Tab
    {
        /// <summary>An OLE colour, or false (xlColorIndexNone in Excel) when the tab has none.</summary>
        public dynamic Color { get; set; } = false;
    }

    public class OutlineClass : Outline
    {
        /// <summary>
        /// This stub throws on every call. Excel's ShowLevels expands or collapses the row and
        /// column outline to the given levels.
        /// </summary>
        public dynamic ShowLevels(object RowLevels = null, object ColumnLevels = null) => throw A1.Unsupported("Outline.ShowLevels");
    }
}
