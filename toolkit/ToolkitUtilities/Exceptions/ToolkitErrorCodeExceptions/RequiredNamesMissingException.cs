/*
 * A BaseToolkitException that takes a message, a solution and extra information, and sets error
 * code 2.7.0 with the title that ErrorTitles gives for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class RequiredNamesMissingException : BaseToolkitException
    {
        public RequiredNamesMissingException(string message, string solution, string extraInfo) : base(message)
        {
            ErrorCode = "2.7.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
            ExtraInfo = extraInfo;
        }
    }
}
