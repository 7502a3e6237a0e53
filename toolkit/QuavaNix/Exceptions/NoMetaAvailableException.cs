/*
 * Exception that either takes code, title, message and solution from the caller or, when given a
 * workbook, sets a fixed code and its looked-up title.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class NoMetaAvailableException : BaseLanvoraException
    {
        public NoMetaAvailableException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null) : base(errorCode, errorTitle, message, solution, innerException) {}

        public NoMetaAvailableException (LanvoraWorkbook lanvoraWorkbook)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "1.11.0";
            // Keyed by ErrorCode, so this line must follow the one above.
            this.ErrorTitle = ExceptionHelper.ErrorTitles[this.ErrorCode];
        }
    }
}
