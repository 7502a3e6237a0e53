/*
 * A BaseWpErrorException for a failed download: it sets error code 4.4.0, looks up that code's
 * title, and keeps the REST response.
 */
using RestSharp;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class FileDownloadErrorException : BaseWpErrorException
    {
        /// <summary>
        /// Holds the same response that was given to the base constructor.
        /// </summary>
        public IRestResponse Response { get; }

        public FileDownloadErrorException(string message, IRestResponse response) : base(message, response)
        {
            ErrorCode = "4.4.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
            Response = response;
        }
    }
}
