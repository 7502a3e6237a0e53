/*
 * A BaseWpErrorException for a REST response, with error code 4.4.1 and its title from
 * ErrorTitles.
 */
using RestSharp;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class ResourceNotFoundException : BaseWpErrorException
    {
        /// <summary>
        /// The arguments come in as (response, message) but go to the base as (message, response).
        /// </summary>
        public ResourceNotFoundException(IRestResponse response, string message) : base(message, response)
        {
            ErrorCode = "4.4.1";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
