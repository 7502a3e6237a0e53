/*
 * An exception for an invalid zoom scale, holding a message and optionally the exception behind
 * it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class InvalidZoomScaleException : Exception
    {
        public InvalidZoomScaleException(string message) : base(message)
        {
        }

        public InvalidZoomScaleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
