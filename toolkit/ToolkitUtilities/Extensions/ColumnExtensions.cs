using System;
using QuavaNix.ColumnManagement.Construct;

namespace ToolkitUtilities.Extensions
{
    public static class ColumnExtensions
    {
        // According to Microsoft, it is 2^14 columns for each worksheet.
        private const int ExcelColumnLimit = 16384;
        private const int UniqueAlphabetLetters = 26;
        /// <summary>
        /// Character code of 'A'.
        /// </summary>
        private const int LetterACharacterNumber = 65;

        /// <summary>
        /// Compare two columns in a Toolkit-specific context.
        /// If both are Periods, then do additional custom comparison.
        /// </summary>
        public static int ToolkitColumnCompareTo(this Column column, object obj)
        {
            // Title and AddedColumn are kept out of the period comparison even when they are
            // periods, and use the plain CompareTo.
            if (obj != null && obj is Period && column is Period && !(column is Title) && !(column is AddedColumn))
            {
                return (column as Period).ToolkitPeriodCompareTo(obj);
            }

            return column.CompareTo(obj);
        }

        /// <summary>
        /// Get Excel Column string for given index.
        /// </summary>
        public static string GetExcelColumn(int index)
        {

            int excelColumnNumber = index;
            string excelColumnName = string.Empty;
            int offset = 0;

            // Valid range is 1 to 16384, that is A to XFD.
            if (!(index >= 1 && index <= ExcelColumnLimit))
            {
                throw new ArgumentOutOfRangeException("index", $"Column index is out of range. Must be greater than or equal to 1 and less than or equal to 16,384.");
            }

            while (excelColumnNumber > 0)
            {
                // Base 26 without a zero digit: 28 gives offset 1 ('B'), then (28 - 1) / 26 = 1
                // gives 'A', so "AB"; 26 gives "Z".
                offset = (excelColumnNumber - 1) % UniqueAlphabetLetters;
                excelColumnName = Convert.ToChar(LetterACharacterNumber + offset) + excelColumnName;
                excelColumnNumber = (excelColumnNumber - offset) / UniqueAlphabetLetters;
            }

            return excelColumnName;
        }

        /// <summary>
        /// Get column number for given excel column name
        /// </summary>
        public static int GetExcelColumnNumber(this string columnName)
        {
            int columnNumber = 0;

            for (int i = 0; i < columnName.Length; i++)
            {
                // Expects upper-case letters only: "AB" gives 1 * 26 + 2 = 28; an empty string
                // gives 0.
                int columnCharToNumValue = columnName[i] - LetterACharacterNumber + 1;
                columnNumber = columnNumber * UniqueAlphabetLetters + columnCharToNumValue;
            }

            return columnNumber;
        }
    }
}
