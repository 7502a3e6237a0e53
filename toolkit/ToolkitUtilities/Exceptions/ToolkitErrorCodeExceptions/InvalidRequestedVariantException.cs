/*
 * A BaseWpErrorException built from a message and a REST response, with error code 4.4.3 and the
 * title that ErrorTitles gives for it.
 */
using RestSharp;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class InvalidRequestedVariantException : BaseWpErrorException
    {
        public InvalidRequestedVariantException(string message, IRestResponse response) : base(message, response)
        {
            ErrorCode = "4.4.3";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
