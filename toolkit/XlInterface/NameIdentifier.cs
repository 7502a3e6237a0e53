using System;
using System.Text.RegularExpressions;

namespace XlInterface
{
    /// <summary>Identifies a defined name: its identifier and, for a worksheet-scoped name, its worksheet.</summary>
    public class NameIdentifier : IEquatable<NameIdentifier>
    {
        /// <param name="fullIdentifier">The name as Excel writes it: <c>Name</c>, <c>Sheet1!Name</c> or <c>'Sheet 1'!Name</c>.</param>
        public NameIdentifier(string fullIdentifier)
        {
            // LastIndexOf keeps a worksheet name that contains '!' whole: 'A!B'!X gives worksheet
            // A!B and identifier X. fullIdentifier must not be null.
            var separator = fullIdentifier.LastIndexOf('!');
            if (separator < 0)
            {
                Identifier = fullIdentifier;
                return;
            }

            Identifier = fullIdentifier.Substring(separator + 1);
            var worksheetName = fullIdentifier.Substring(0, separator);
            // Length > 1 stops a lone quote from reaching Substring(1, -1), which would throw. A
            // doubled quote stands for one quote: 'Bob''s'!X gives Bob's.
            if (worksheetName.Length > 1 && worksheetName.StartsWith("'") && worksheetName.EndsWith("'"))
            {
                worksheetName = worksheetName.Substring(1, worksheetName.Length - 2).Replace("''", "'");
            }
            WorksheetName = worksheetName;
        }

        /// <summary>
        /// An empty worksheet name is stored as null, so it equals the workbook-scoped name with
        /// the same identifier.
        /// </summary>
        public NameIdentifier(string identifier, string worksheetName)
        {
            Identifier = identifier;
            WorksheetName = string.IsNullOrEmpty(worksheetName) ? null : worksheetName;
        }

        public string Identifier { get; }

        /// <summary>The worksheet of a worksheet-scoped name, null for a workbook-scoped one.</summary>
        public string WorksheetName { get; }

        /// <summary>The name as Excel writes it: the worksheet name quoted only where a formula needs it.</summary>
        public string FullIdentifier =>
            WorksheetName == null ? Identifier
            : Regex.IsMatch(WorksheetName, @"^[A-Za-z_\p{L}][\w.\p{L}]*$") && !Regex.IsMatch(WorksheetName, @"^([A-Za-z]{1,3}\d+|[Rr]\d*[Cc]\d*)$")
                ? $"{WorksheetName}!{Identifier}"
                : $"'{WorksheetName.Replace("'", "''")}'!{Identifier}";

        /// <summary>
        /// Both parts are compared ordinally, ignoring case. string.Equals treats two null
        /// worksheet names as equal.
        /// </summary>
        public bool Equals(NameIdentifier other) =>
            other != null
            && string.Equals(Identifier, other.Identifier, StringComparison.OrdinalIgnoreCase)
            && string.Equals(WorksheetName, other.WorksheetName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as NameIdentifier);

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so Sheet1!X and SHEET1!x hash alike.
        /// Null counts as empty, and the multiplication wraps on overflow in the default unchecked
        /// context.
        /// </summary>
        public override int GetHashCode() =>
            StringComparer.OrdinalIgnoreCase.GetHashCode(Identifier ?? "") * 31
            + StringComparer.OrdinalIgnoreCase.GetHashCode(WorksheetName ?? "");

        public override string ToString() => FullIdentifier;
    }
}
