/*
 * A BaseToolkitException that takes a message and a solution text, and sets error code 2.2.3 with
 * its title from ErrorTitles.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class MismatchedPeriodsException : BaseToolkitException
    {
        public MismatchedPeriodsException(string message, string solution) : base(message)
        {
            ErrorCode = "2.2.3";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
        }
    }
}
