/*
 * A BaseToolkitException that takes a message and a solution text, and sets error code 2.2.1 with
 * the title that ErrorTitles gives for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class IncorrectPeriodFormatException : BaseToolkitException
    {
        public IncorrectPeriodFormatException(string message, string solution) : base(message)
        {
            ErrorCode = "2.2.1";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
        }
    }
}
