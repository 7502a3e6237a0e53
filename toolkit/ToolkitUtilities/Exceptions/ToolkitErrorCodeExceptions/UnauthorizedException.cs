/*
 * A BaseWpErrorException built from a message and a REST response, with error code 4.4.2 and the
 * title that ErrorTitles gives for it.
 */
using RestSharp;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class UnauthorizedException : BaseWpErrorException
    {
        public UnauthorizedException(string message, IRestResponse response) : base(message, response)
        {
            ErrorCode = "4.4.2";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
