/*
 * The base exception carries an optional error code, title, user solution and extra information,
 * all settable after construction. It can also carry the workbook involved, which only the
 * workbook constructors set. Each constructor fills only its own fields and leaves the rest null.
 */
using System;

namespace QuavaNix.Exceptions
{
    /// <summary>
    /// The base of the project's exceptions: an error code and title (see ExceptionHelper), a solution for the user and extra information for staff.
    /// </summary>
    public class BaseLanvoraException : Exception
    {
        public string ErrorCode { get; set; }

        public string ErrorTitle { get; set; }

        public string Solution { get; set; }

        public string ExtraInfo { get; set; }

        /// <summary>
        /// Get-only, so it stays null unless one of the three workbook constructors set it.
        /// </summary>
        public LanvoraWorkbook LanvoraWorkbook { get; }

        public BaseLanvoraException()
        {
        }

        public BaseLanvoraException(string message) : base(message)
        {
        }

        public BaseLanvoraException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This is the only constructor that fills the code, title, solution and extra information,
        /// and it leaves LanvoraWorkbook null.
        /// </summary>
        public BaseLanvoraException(string errorCode, string errorTitle, string message, string solution, Exception innerException = null, string extraInfo = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            ErrorTitle = errorTitle;
            Solution = solution;
            ExtraInfo = extraInfo;
        }

        /// <summary>
        /// This constructor has no message, so the base Exception supplies its default one.
        /// </summary>
        public BaseLanvoraException(LanvoraWorkbook lanvoraWorkbook)
        {
            LanvoraWorkbook = lanvoraWorkbook;
        }

        public BaseLanvoraException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message)
        {
            LanvoraWorkbook = lanvoraWorkbook;
        }

        public BaseLanvoraException(string message, Exception inner, LanvoraWorkbook lanvoraWorkbook) : base(message, inner)
        {
            LanvoraWorkbook = lanvoraWorkbook;
        }
    }
}
