/*
 * An exception for a failed save that carries a message and, optionally, the exception that caused
 * it.
 */
using System;

namespace XlInterface.Exceptions
{
    public class CannotSaveFileException : Exception
    {
        public CannotSaveFileException(string message) : base(message)
        {
        }

        public CannotSaveFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
