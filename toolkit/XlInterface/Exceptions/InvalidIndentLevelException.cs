/*
 * An exception for an invalid indent level, holding a message and optionally the exception behind
 * it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class InvalidIndentLevelException : Exception
    {
        public InvalidIndentLevelException(string message) : base(message)
        {
        }

        public InvalidIndentLevelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
