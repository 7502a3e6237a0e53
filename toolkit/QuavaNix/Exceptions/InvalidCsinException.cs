/*
 * Exception for an invalid CSIN. Every constructor except the five-argument one, including the
 * parameterless one, stamps the fixed code and title from ExceptionHelper.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class InvalidCsinException : BaseLanvoraException
    {
        public InvalidCsinException()
        {
            Initialize();
        }

        public InvalidCsinException(string message) : base(message)
        {
            Initialize();
        }

        public InvalidCsinException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null)
            : base(errorCode, errorTitle, message, solution, innerException, null)
        {
        }

        public InvalidCsinException(string message, Exception inner) : base(message, inner)
        {
            Initialize();
        }

        /// <summary>
        /// Overwrites the code and title after base construction. An absent dictionary entry would
        /// throw KeyNotFoundException here.
        /// </summary>
        private void Initialize()
        {
            ErrorCode = ExceptionHelper.InvalidCsinExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.InvalidCsinExceptionCode];
        }
    }
}
