using System;

namespace ResearchUtilities.AddressConverter
{
    public class ColumnNumberConverter
    {
        // Function to convert the index number back to the format used in Excel
        // the function makes sure the index is on Excel range
        public static string GetExcelColumn(int index) 
        {
            // iOr is the working copy consumed by the loop; index is kept unchanged for the range
            // check.
            int iOr = index;
            string retVal = string.Empty;
            int iRem = 0;

            // index can only be on Excel range
            if (index < 1 || index > 16384)
            {
                throw new ArgumentOutOfRangeException(
                    "index",
                    "Column index is out of range. Must be greater than or equal to 1 and less than or equal to 16,384.");
            }
            
            while (iOr > 0)
            {
                // Column letters are base 26 with no zero digit, so 1 is subtracted before taking
                // the remainder. For example, 28 gives 'B' with remainder 1, then 1 gives 'A', so
                // the result is "AB".
                iRem = (iOr - 1) % 26;
                retVal = (char)(65 + iRem) + retVal;
                iOr = (iOr - iRem) / 26;
            }
            return retVal;
        }

        /// <summary>
        /// This function converts a string (e.g. XFB) to its respective column number as to what it is being represented in the worksheet.
        /// </summary>
        /// <param name="columnName">the name of the column we wish to have the index for in cell referece terms (e.g. A1 format)</param>
        /// <returns>
        /// The column's numeric cell reference given a string
        /// </returns>
        public static int GetExcelColumnNumber(string columnName)
        {
            int columnNumber = 0;
            for (int i = 0; i < columnName.Length; i++)
            {
                // Expects uppercase A-Z only. Nothing is validated, and an empty name gives 0. For
                // example, "AB" gives 1*26+2 = 28.
                int digitValue = columnName[i] - 'A' + 1;
                columnNumber = (columnNumber * 26) + digitValue;
            }

            return columnNumber;
        }
    }
}
