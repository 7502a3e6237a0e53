/*
 * An exception for an invalid font style, holding a message and optionally the exception behind
 * it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class InvalidFontStyleException : Exception
    {
        public InvalidFontStyleException(string message) : base(message)
        {
        }

        public InvalidFontStyleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
