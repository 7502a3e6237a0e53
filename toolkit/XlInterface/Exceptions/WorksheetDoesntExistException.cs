/*
 * Exception for a missing worksheet, with a message built from the workbook name and the sheet's
 * name or index.
 */
using System;

namespace XlInterface.Exceptions
{
    public class WorksheetDoesntExistException : Exception
    {
        public WorksheetDoesntExistException(string worksheetName, string workbookName)
            : base($"Worksheet {worksheetName} doesn't exist in workbook {workbookName}.")
        {
        }

        /// <summary>
        /// For lookups by position instead of name.
        /// </summary>
        public WorksheetDoesntExistException(int worksheetIndex, string workbookName)
            : base($"Worksheet at index {worksheetIndex} doesn't exist in workbook {workbookName}.")
        {
        }
    }
}
