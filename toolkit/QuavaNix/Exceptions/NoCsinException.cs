/*
 * Exception whose parameterless and message constructors assign a fixed error code and then take
 * the matching title from ExceptionHelper.ErrorTitles.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class NoCsinException : BaseLanvoraException
    {
        public NoCsinException ()
        {
            this.Initialize();
        }

        public NoCsinException (string message) : base(message)
        {
            this.Initialize();
        }

        /// <summary>
        /// Leaves code and title exactly as supplied, without calling Initialize.
        /// </summary>
        public NoCsinException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null) : base(errorCode, errorTitle, message, solution, innerException) {}

        public NoCsinException (string message, Exception inner) : base(message, inner)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "1.10.0";
            // Runs after the code is set, since it reads the title by that code.
            this.ErrorTitle = ExceptionHelper.ErrorTitles[this.ErrorCode];
        }
    }
}
