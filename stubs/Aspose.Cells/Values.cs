// Part of the Aspose.Cells stand-in: turns ClosedXML cell values, colours and references into the plain .NET values
// Aspose.Cells hands out (double, string, bool, DateTime, error text; System.Drawing.Color).
namespace Aspose.Cells
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ClosedXML.Excel;

    internal static class Values
    {
        /// <summary>The cell's value; a formula that can't be calculated (a cycle) gives its last calculated value.</summary>
        internal static XLCellValue Read(IXLCell cell)
        {
            try
            {
                return cell.Value;
            }
            catch (InvalidOperationException)
            {
                return cell.CachedValue;
            }
        }

        internal static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.Text: return value.GetText();
                case XLDataType.Error: return value.ToString();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan().TotalDays;
                default: return value.ToString();
            }
        }

        internal static XLCellValue ToXL(object value)
        {
            switch (value)
            {
                case null: return Blank.Value;
                case string s: return s;
                case bool b: return b;
                case DateTime d: return d;
                case TimeSpan t: return t;
                case XLCellValue v: return v;
                case IConvertible c when !(value is char) && !(value is Enum): return c.ToDouble(null);
                default: return value.ToString();
            }
        }
    }

    internal static class Colors
    {
        internal static Color ToColor(XLColor color, Workbook workbook)
        {
            if (color == null || !color.HasValue)
            {
                return Color.Empty;
            }
            switch (color.ColorType)
            {
                case XLColorType.Theme: return workbook.X.Theme.ResolveThemeColor(color.ThemeColor).Color;
                default: return color.Color;
            }
        }

        internal static XLColor ToXL(Color color) => color.IsEmpty ? XLColor.NoColor : XLColor.FromColor(color);
    }

    internal static class References
    {
        private static readonly Regex Reference = new Regex(
            @"(?<![\w.$])(?:(?:'(?<sheet>(?:[^']|'')+)'|(?<sheet>[\[\]\w.]+))!)?" +
            @"(?:\$?(?<c1>[A-Z]{1,3})\$?(?<r1>\d+)(?::\$?(?<c2>[A-Z]{1,3})\$?(?<r2>\d+))?|\$?(?<c1>[A-Z]{1,3}):\$?(?<c2>[A-Z]{1,3})|\$?(?<r1>\d+):\$?(?<r2>\d+))(?![\w(!])",
            RegexOptions.IgnoreCase);

        private const string SheetPrefix = @"(?:(?:'(?:[^']|'')+'|[\w.]+)!)?";

        private static readonly Regex PlainReference = new Regex(
            "^(?:" + SheetPrefix + @"(?:\$?[A-Z]{1,3}\$?\d+(?::\$?[A-Z]{1,3}\$?\d+)?|\$?[A-Z]{1,3}:\$?[A-Z]{1,3}|\$?\d+:\$?\d+)(?:,(?!$)|$))+$",
            RegexOptions.IgnoreCase);

        /// <summary>True for a name formula that is only references (<c>Sheet1!$A$1:$B$2</c>, unions of them).</summary>
        internal static bool IsPlainReference(string refersTo) => refersTo != null && PlainReference.IsMatch(refersTo.TrimStart('='));

        private static readonly Regex Strings = new Regex("\"(?:[^\"]|\"\")*\"");

        /// <summary>The cell areas a formula's A1 references name (strings left out).</summary>
        internal static IEnumerable<ReferredArea> Parse(string formula, string ownSheet)
        {
            foreach (Match m in Reference.Matches(Strings.Replace(formula ?? string.Empty, "\"\"")))
            {
                var sheet = m.Groups["sheet"].Success ? m.Groups["sheet"].Value.Replace("''", "'") : ownSheet;
                var external = sheet.StartsWith("[") || sheet.Contains("]");
                var c1 = m.Groups["c1"].Success ? XLHelper.GetColumnNumberFromLetter(m.Groups["c1"].Value) : 1;
                var c2 = m.Groups["c2"].Success ? XLHelper.GetColumnNumberFromLetter(m.Groups["c2"].Value) : m.Groups["c1"].Success ? c1 : XLHelper.MaxColumnNumber;
                var r1 = m.Groups["r1"].Success ? int.Parse(m.Groups["r1"].Value) : 1;
                var r2 = m.Groups["r2"].Success ? int.Parse(m.Groups["r2"].Value) : m.Groups["r1"].Success ? r1 : XLHelper.MaxRowNumber;
                yield return new ReferredArea
                {
                    SheetName = external ? sheet.Substring(sheet.IndexOf(']') + 1) : sheet,
                    IsExternalLink = external,
                    StartRow = Math.Min(r1, r2) - 1,
                    EndRow = Math.Max(r1, r2) - 1,
                    StartColumn = Math.Min(c1, c2) - 1,
                    EndColumn = Math.Max(c1, c2) - 1,
                };
            }
        }
    }
}
