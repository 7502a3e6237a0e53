using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace XlInterface
{
    /// <summary>Finds cell addresses and references in A1-style addresses and formulas.</summary>
    public static class AddressParser
    {
        /// <summary>A whole-row or whole-column range: <c>A:C</c>, <c>$A:$A</c>, <c>1:3</c>.</summary>
        public static readonly Regex EntireRowOrColumnRangeRegex =
            new Regex(@"^\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}$|^\$?\d+:\$?\d+$", RegexOptions.Compiled);

        /// <summary>The column letters of a single cell address.</summary>
        public static readonly Regex AbsoluteColumnRegex = new Regex(@"[A-Za-z]{1,3}", RegexOptions.Compiled);

        /// <summary>The row number of a single cell address.</summary>
        public static readonly Regex AbsoluteRowRegex = new Regex(@"\d+", RegexOptions.Compiled);

        private static readonly Regex CellAddressRegex =
            new Regex(@"(?<![A-Za-z0-9_.$])\$?[A-Za-z]{1,3}\$?\d+(?![A-Za-z0-9_(!])", RegexOptions.Compiled);

        /// <summary>A cell or range reference with no worksheet or workbook before it.</summary>
        private static readonly Regex InternalReferenceRegex =
            new Regex(@"(?<![A-Za-z0-9_.$!'\]])\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?(?![A-Za-z0-9_(!])", RegexOptions.Compiled);

        private static readonly Regex StringLiteralRegex = new Regex("\"(?:[^\"]|\"\")*\"", RegexOptions.Compiled);

        /// <summary>The single cell addresses in the text (<c>A1:B2</c> gives <c>A1</c> and <c>B2</c>).</summary>
        public static IEnumerable<Match> GetCellAddresses(string address)
        {
            return CellAddressRegex.Matches(address ?? string.Empty).Cast<Match>();
        }

        /// <summary>The references of a formula that name no worksheet (text in quotes left out).</summary>
        public static MatchCollection GetInternalCellRangeReferences(string formula)
        {
            var text = StringLiteralRegex.Replace(formula ?? string.Empty, m => new string(' ', m.Length));
            return InternalReferenceRegex.Matches(text);
        }
    }
}
