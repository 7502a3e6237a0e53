/*
 * Exception for an invalid period. The message and message-with-inner constructors stamp the fixed
 * code and title, and the five-argument constructor uses the caller's.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class InvalidPeriodException : BaseLanvoraException
    {
        public InvalidPeriodException(string message) : base(message)
        {
            Initialize();
        }
        public InvalidPeriodException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }
        public InvalidPeriodException(string message, Exception inner) : base(message, inner)
        {
            Initialize();
        }

        /// <summary>
        /// Runs after the base constructor, so these assignments replace whatever the base stored.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.InvalidPeriodExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.InvalidPeriodExceptionCode];
        }
    }
}
