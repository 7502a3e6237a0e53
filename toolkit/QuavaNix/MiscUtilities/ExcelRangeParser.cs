using XlInterface;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuavaNix.MiscUtilities
{
    public static class ExcelRangeParser
    {
        public static char RangeDelimiter { get; } = ':';

        public static char SheetDelimiter { get; } = '!';

        public static char AbsoluteDelimiter { get; } = '$';

        // Checks if a range is in A1 notation and row notation
        // ie. $1:$1, 1:1    Not valid are: Vol!1:1
        public static bool CheckRangeIsEntireRow(string rangeString)
        {
            // Null here means more than one '!' was found.
            string rangeCells = IsolateRefersToCells(rangeString);

            if (rangeString.Contains(RangeDelimiter) && rangeCells != null)
            {
                // Exactly one ':' is allowed in the original string.
                if (rangeString.Count(r => r == RangeDelimiter) == 1)           // Excel range must contain only one delimiter
                {
                    string[] indivRefersToRanges = rangeCells.Split(RangeDelimiter);

                    // Both sides must be the same digits-only row: "$1:$1" gives true, "1:3" and
                    // "A1:A1" give false.
                    if (indivRefersToRanges[0] == indivRefersToRanges[1] && indivRefersToRanges[0].All(char.IsDigit))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Drops one sheet prefix, removes '$' and uppercases: "Vol!$a$1" becomes "A1". More than
        /// one '!' returns null.
        /// </summary>
        public static string IsolateRefersToCells(string refersToAddress)
        {
            int sheetDelimiterCount = refersToAddress.Count(s => s == SheetDelimiter);

            if (sheetDelimiterCount <= 1)
            {
                if (sheetDelimiterCount == 1)
                {
                    string[] rangeSplitBySheet = refersToAddress.Split(SheetDelimiter);
                    refersToAddress = rangeSplitBySheet[1];
                }

                return refersToAddress.Replace(AbsoluteDelimiter.ToString(), string.Empty).ToUpper();
            }

            return null;
        }

        public static bool CheckIfNameRefersToRange(IName nameItem)
        {
            if (nameItem.RefersToRange != null) return true;        // If the name refers to Range, will not be null
            else return false;
        }

        /// <summary>
        /// Removes external file references from an excel address, such as: '[Lanvora Model 10.xlsx]'!C2
        /// </summary>
        public static string RemoveExternalReferences(string excelAddress)
        {
            // Lazy match removes each bracketed segment separately. "'[Lanvora Model 10.xlsx]'!C2"
            // becomes "''!C2".
            string externalReferencesRegex = @"(\[+.*?\])";

            return Regex.Replace(excelAddress, externalReferencesRegex, string.Empty);
        }
    }
}
