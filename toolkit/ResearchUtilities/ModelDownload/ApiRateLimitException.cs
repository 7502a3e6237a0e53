using QuavaNix.Exceptions;

namespace ResearchUtilities.ModelDownload
{
    /// <summary>The web portal answered 429 with a Retry-After header: this client is calling too fast.</summary>
    public class ApiRateLimitException : BaseLanvoraException
    {
        /// <summary>
        /// DownloadFileAsync passes the response body as the message.
        /// </summary>
        public ApiRateLimitException(string message)
            : base(message)
        {
        }
    }
}
