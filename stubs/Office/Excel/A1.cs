// Part of the Excel stand-in (Microsoft.Office.Interop.Excel): A1 addresses, as Excel writes and reads them.
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public static class A1
    {
        public const int MaxRow = 1048576;
        public const int MaxColumn = 16384;

        private static readonly Regex Area = new Regex(
            @"^(?:\$?(?<c1>[A-Z]{1,3})\$?(?<r1>\d+)(?::\$?(?<c2>[A-Z]{1,3})\$?(?<r2>\d+))?|\$?(?<cc1>[A-Z]{1,3}):\$?(?<cc2>[A-Z]{1,3})|\$?(?<rr1>\d+):\$?(?<rr2>\d+))$",
            RegexOptions.IgnoreCase);

        public static string Column(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }

        public static int Column(string letters)
        {
            var column = 0;
            foreach (var ch in letters.ToUpperInvariant())
            {
                column = column * 26 + (ch - 'A' + 1);
            }
            return column;
        }

        public static string Cell(int row, int column, bool rowAbsolute, bool columnAbsolute) =>
            (columnAbsolute ? "$" : "") + Column(column) + (rowAbsolute ? "$" : "") + row;

        /// <summary>Reads "A1", "$A$1:$B$2", "A:C" or "1:3" into a rectangle; false if it is none of these.</summary>
        public static bool TryParseArea(string text, out int row1, out int column1, out int row2, out int column2)
        {
            row1 = column1 = row2 = column2 = 0;
            // Only a single rectangle is read. Excel's Range also accepts unions such as "A1,C3"
            // and defined names, but here these return false.
            var m = Area.Match(text.Trim());
            if (!m.Success)
            {
                return false;
            }
            if (m.Groups["c1"].Success)
            {
                row1 = int.Parse(m.Groups["r1"].Value);
                column1 = Column(m.Groups["c1"].Value);
                row2 = m.Groups["r2"].Success ? int.Parse(m.Groups["r2"].Value) : row1;
                column2 = m.Groups["c2"].Success ? Column(m.Groups["c2"].Value) : column1;
            }
            else if (m.Groups["cc1"].Success)
            {
                (row1, row2) = (1, MaxRow);
                (column1, column2) = (Column(m.Groups["cc1"].Value), Column(m.Groups["cc2"].Value));
            }
            else
            {
                (row1, row2) = (int.Parse(m.Groups["rr1"].Value), int.Parse(m.Groups["rr2"].Value));
                (column1, column2) = (1, MaxColumn);
            }
            if (row1 > row2) (row1, row2) = (row2, row1);
            if (column1 > column2) (column1, column2) = (column2, column1);
            return row1 >= 1 && row2 <= MaxRow && column1 >= 1 && column2 <= MaxColumn;
        }

        /// <summary>Splits "'My Sheet'!$A$1" into the sheet name (null when absent) and the rest.</summary>
        public static (string sheet, string rest) SplitSheet(string reference)
        {
            var bang = reference.LastIndexOf('!');
            if (bang < 0)
            {
                return (null, reference);
            }
            var sheet = reference.Substring(0, bang);
            if (sheet.StartsWith("'") && sheet.EndsWith("'") && sheet.Length >= 2)
            {
                sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
            }
            // Excel resolves a bracketed workbook such as "[Book.xlsx]Sheet1" against that
            // workbook. Here the workbook part is dropped, so "'[Book.xlsx]My Sheet'!A1" gives
            // ("My Sheet", "A1") whichever workbook it names.
            var bracket = sheet.LastIndexOf(']');
            return (bracket >= 0 ? sheet.Substring(bracket + 1) : sheet, reference.Substring(bang + 1));
        }

        public static string QuoteSheet(string sheet) =>
            Regex.IsMatch(sheet, @"^[A-Za-z_][A-Za-z0-9_.]*$") && !Regex.IsMatch(sheet, @"^[A-Za-z]{1,3}\d+$")
                ? sheet
                : "'" + sheet.Replace("'", "''") + "'";

        /// <summary>The error Excel's COM interface raises for a bad argument or a missing item.</summary>
        public static COMException Error(string message) => new COMException(message, unchecked((int)0x800A03EC));

        public static NotSupportedException Unsupported(string member) =>
            new NotSupportedException(member + " is not done by the Excel stand-in (no calculation engine, no rendering).");
    }
}
