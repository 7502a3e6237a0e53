/*
 * Parses Excel address strings by stripping sheet prefixes, absolute markers and external workbook
 * brackets, detects whole-row references, and checks whether a defined name points at a range.
 */
using System;
using System.Linq;
using XlInterface;
using System.Text.RegularExpressions;

namespace ResearchUtilities.MiscUtilities
{
    public static class ExcelRangeParser
    {
        public static char RangeDelimiter { get; } = ':';
        public static char SheetDelimiter { get; } = '!';
        public static char AbsoluteDelimiter { get; } = '$';

        /// <summary>
        /// True only for a single-row reference such as "Sheet1!$5:$5": the cell part becomes
        /// "5:5", both sides are equal and all digits; "A1:B2" or "5:7" give false.
        /// </summary>
        public static bool CheckRangeIsEntireRow(string rangeString)
        {
            var refersToCellsString = IsolateRefersToCells(rangeString);
            if (rangeString.Contains(RangeDelimiter) && refersToCellsString != null)
            {
                if (rangeString.Count(r => r == RangeDelimiter) == 1)
                {
                    var rangeSplits = refersToCellsString.Split(RangeDelimiter);
                    if (rangeSplits[0] == rangeSplits[1] && rangeSplits[0].All(c => char.IsDigit(c)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string IsolateRefersToCells(string refersToAddress)
        {
            var cellSheetDelimiters = refersToAddress.Count(s => s == SheetDelimiter);
            // With no '!' the whole text is the cell part; with more than one '!' the address is
            // rejected as null.
            if (cellSheetDelimiters <= 1)
            {
                if (cellSheetDelimiters == 1)
                {
                    refersToAddress = refersToAddress.Split(SheetDelimiter)[1];
                }
                // E.g. "Data!$a$1:$B$2" becomes "A1:B2".
                return refersToAddress.Replace(AbsoluteDelimiter.ToString(), string.Empty).ToUpper();
            }
            return null;
        }

        public static bool CheckIfNameRefersToRange(IName nameItem)
        {
            if (nameItem.RefersToRange != null)
            {
                return true;
            }
            return false;
        }
    


        public static string RemoveExternalReferences(string excelAddress)
            {
                // Removes each run of '[' up to the first following ']', then every single quote,
                // so "'[Book.xlsx]Sheet1'!A1" becomes "Sheet1!A1".
                var regEx = @"(\[+.*?\])";
                return Regex.Replace(excelAddress, regEx, string.Empty).Replace("'", string.Empty);
            }
    }
}
