/*
 * A BaseToolkitException that takes a message and a solution text, and sets error code 2.4.0 with
 * its title from ErrorTitles.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class OutOfDateWorkbookException : BaseToolkitException
    {
        public OutOfDateWorkbookException(string message, string solution) : base(message)
        {
            ErrorCode = "2.4.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
        }
    }
}
