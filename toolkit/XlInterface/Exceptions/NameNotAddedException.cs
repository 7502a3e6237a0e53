/*
 * Exception for a name that could not be added, with an optional inner cause.
 */
using System;

namespace XlInterface.Exceptions
{
    public class NameNotAddedException : Exception
    {
        public NameNotAddedException(string message) : base(message)
        {
        }

        public NameNotAddedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
