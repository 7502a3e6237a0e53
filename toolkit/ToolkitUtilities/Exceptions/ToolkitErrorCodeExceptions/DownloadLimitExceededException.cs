/*
 * An exception for an exceeded download limit, built with or without the REST response. Both
 * constructors set error code 4.4.29 and look up its title from the helper's table.
 */
using RestSharp;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class DownloadLimitExceededException : BaseWpErrorException
    {
        public DownloadLimitExceededException(string message) : base(message)
        {
            ErrorCode = "4.4.29";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }

        public DownloadLimitExceededException(string message, IRestResponse response) : base(message, response)
        {
            ErrorCode = "4.4.29";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
