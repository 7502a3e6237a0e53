/*
 * An exception for an invalid range, holding a message and optionally the exception that caused
 * it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class InvalidRangeException : Exception
    {
        public InvalidRangeException(string message) : base(message)
        {
        }

        public InvalidRangeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
