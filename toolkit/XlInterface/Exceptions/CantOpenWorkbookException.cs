/*
 * An exception for a workbook that cannot be opened, holding a message and optionally the
 * underlying exception.
 */
using System;

namespace XlInterface.Exceptions
{
    public class CantOpenWorkbookException : Exception
    {
        public CantOpenWorkbookException(string message) : base(message)
        {
        }

        public CantOpenWorkbookException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
