/*
 * Exception with a fixed default error code and title for the simpler constructors. The
 * full-detail constructor also forwards an extraInfo string, which LanvoraWorksheet uses to name
 * the missing sheet.
 */
using System;

namespace QuavaNix.Exceptions
{
    public class NotLanvoraWorkbookException : BaseLanvoraException
    {
        public NotLanvoraWorkbookException ()
        {
            this.Initialize();
        }

        public NotLanvoraWorkbookException (string message) : base(message)
        {
            this.Initialize();
        }

        /// <summary>
        /// Does not call Initialize, so the supplied code, title and extra information are kept as
        /// given.
        /// </summary>
        public NotLanvoraWorkbookException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null, string extraInfo = null) : base(errorCode, errorTitle, message, solution, innerException, extraInfo) {}

        public NotLanvoraWorkbookException (string message, Exception inner) : base(message, inner)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "1.12.0";
            // Reads the title for the code just assigned.
            this.ErrorTitle = ExceptionHelper.ErrorTitles[this.ErrorCode];
        }
    }
}
