/*
 * Exception carrying its own fixed error code; every constructor except the full-detail one sets
 * that code and then fetches its title from ExceptionHelper.ErrorTitles.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class MultipleZCsinNamesInSingleRowException : BaseLanvoraException
    {
        public MultipleZCsinNamesInSingleRowException ()
        {
            this.Initialize();
        }

        public MultipleZCsinNamesInSingleRowException (string message) : base(message)
        {
            this.Initialize();
        }

        /// <summary>
        /// Bypasses Initialize and keeps whatever code and title the caller passes.
        /// </summary>
        public MultipleZCsinNamesInSingleRowException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null) : base(errorCode, errorTitle, message, solution, innerException) {}

        public MultipleZCsinNamesInSingleRowException (string message, Exception inner) : base(message, inner)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "1.9.0";
            // Depends on the assignment above, because the lookup key is ErrorCode.
            this.ErrorTitle = ExceptionHelper.ErrorTitles[this.ErrorCode];
        }
    }
}
