/*
 * Exception for column-manager failures. The message and message-with-inner constructors fill in
 * the fixed code and title from ExceptionHelper, while the five-argument constructor passes
 * caller-supplied values to the base unchanged.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class ColumnManagerException : BaseLanvoraException
    {
        public ColumnManagerException(string message) : base(message)
        {
            Initialize();
        }

        public ColumnManagerException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }

        public ColumnManagerException(string message, Exception inner) : base(message, inner)
        {
            Initialize();
        }

        /// <summary>
        /// Runs after the base constructor, so these values replace whatever code and title the
        /// base set.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.ColumnManagerExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.ColumnManagerExceptionCode];
        }
    }
}
