/*
 * Exception for an unacceptable model version. It is the only class here besides
 * InvalidCsinException with a parameterless constructor. Every constructor except the
 * five-argument one stamps the fixed code and title.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class IllegalModelVersionException : BaseLanvoraException
    {
        public IllegalModelVersionException()
        {
            Initialize();
        }

        public IllegalModelVersionException(string message) : base(message)
        {
            Initialize();
        }

        public IllegalModelVersionException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }

        public IllegalModelVersionException(string message, Exception ex) : base(message, ex)
        {
            Initialize();
        }

        /// <summary>
        /// Assigned after the base constructor has run, so these override any code or title set by
        /// the base.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.IllegalModelVersionExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.IllegalModelVersionExceptionCode];
        }
    }
}
