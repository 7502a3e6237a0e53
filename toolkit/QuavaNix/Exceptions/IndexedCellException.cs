/*
 * Exception for indexed-cell failures. Only the message-only constructor fills in the fixed code
 * and title; the five-argument one takes them from the caller.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class IndexedCellException : BaseLanvoraException
    {
        public IndexedCellException(string message) : base(message)
        {
            Initialize();
        }

        public IndexedCellException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }

        /// <summary>
        /// Called only from the message-only constructor.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.IndexedCellExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.IndexedCellExceptionCode];
        }
    }
}
