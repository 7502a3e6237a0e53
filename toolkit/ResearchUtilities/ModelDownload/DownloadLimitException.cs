using QuavaNix.Exceptions;

namespace ResearchUtilities.ModelDownload
{
    /// <summary>The web portal answered 429 without a Retry-After header: the user's download limit is reached.</summary>
    public class DownloadLimitException : BaseLanvoraException
    {
        public DownloadLimitException(string message)
            : base(message)
        {
        }
    }
}
