/*
 * A BaseToolkitException that takes a message and a solution text, and sets error code 3.1.0 with
 * the title that ErrorTitles gives for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class VarianceReportFailureException : BaseToolkitException
    {
        public VarianceReportFailureException(string message, string solution) : base(message)
        {
            ErrorCode = "3.1.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Solution = solution;
        }
    }
}
