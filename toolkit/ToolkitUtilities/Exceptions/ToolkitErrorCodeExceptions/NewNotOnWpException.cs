/*
 * A BaseWpErrorException built from a message alone, with error code 4.2.0 and the title that
 * ErrorTitles gives for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class NewNotOnWpException : BaseWpErrorException
    {
        public NewNotOnWpException(string message) : base(message)
        {
            ErrorCode = "4.2.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
