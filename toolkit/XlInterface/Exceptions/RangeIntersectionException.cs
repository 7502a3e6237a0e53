/*
 * Exception about range intersections, carrying a caller-supplied message and optionally the
 * exception that caused it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class RangeIntersectionException : Exception
    {
        public RangeIntersectionException(string message) : base(message)
        {
        }

        public RangeIntersectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
