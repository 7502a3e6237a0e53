/*
 * Exception that stamps a fixed error code, and the title looked up for that code in
 * ExceptionHelper.ErrorTitles, onto each message-based instance.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class InvalidTransitionPeriodTypeException : BaseLanvoraException
    {
        public InvalidTransitionPeriodTypeException (string message) : base(message)
        {
            this.Initialize();
        }

        /// <summary>
        /// Skips Initialize, so the caller's own code and title stand.
        /// </summary>
        public InvalidTransitionPeriodTypeException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null) : base(errorCode, errorTitle, message, solution, innerException) {}

        public InvalidTransitionPeriodTypeException (string message, Exception inner) : base(message, inner)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "1.8.0";
            // The title is keyed by ErrorCode, so the code has to be assigned first.
            this.ErrorTitle = ExceptionHelper.ErrorTitles[this.ErrorCode];
        }
    }
}
