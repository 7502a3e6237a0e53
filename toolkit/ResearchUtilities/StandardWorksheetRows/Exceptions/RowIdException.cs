/*
 * Exception raised when a row identifier string fails RowId validation, with the usual message and
 * inner-exception constructors.
 */
using System;
using QuavaNix.Exceptions;

namespace ResearchUtilities.StandardWorksheetRows.Exceptions
{
    public class RowIdException : BaseLanvoraException
    {
        public RowIdException()
        {
        }

        public RowIdException(string message) : base(message)
        {
        }
        
        public RowIdException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
