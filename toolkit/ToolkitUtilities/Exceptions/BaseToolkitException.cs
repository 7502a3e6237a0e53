/*
 * Base exception for toolkit errors: derives from BaseLanvoraException and passes the message and
 * inner exception unchanged through its three constructors.
 */
using QuavaNix.Exceptions;
using System;

namespace ToolkitUtilities.Exceptions
{
    public class BaseToolkitException : BaseLanvoraException
    {
        public BaseToolkitException()
        {
        }

        public BaseToolkitException(string message)
            : base(message)
        {
        }

        public BaseToolkitException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
