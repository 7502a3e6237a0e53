/*
 * A BaseToolkitException that takes a message and a solution text, and sets error code 2.3.0 with
 * the title that ErrorTitles gives for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class IncompatibleDataTableException : BaseToolkitException
    {
        public IncompatibleDataTableException(string message, string solution) : base(message)
        {
            ErrorCode = "2.3.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
        }
    }
}
