/*
 * Exception for an invalid column. The message-only and message-with-inner constructors stamp the
 * fixed code and title, and the five-argument constructor uses caller-supplied ones.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class InvalidColumnException : BaseLanvoraException
    {
        public InvalidColumnException(string message) : base(message)
        {
            Initialize();
        }

        public InvalidColumnException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }

        public InvalidColumnException(string message, Exception inner) : base(message, inner)
        {
            Initialize();
        }

        /// <summary>
        /// Runs after the base constructor, so the fixed code and title win over anything the base
        /// assigned.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.InvalidColumnExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.InvalidColumnExceptionCode];
        }
    }
}
