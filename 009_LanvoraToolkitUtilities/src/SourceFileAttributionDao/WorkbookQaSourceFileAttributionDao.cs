using System.Net.Http;
using Serilog;

namespace ToolkitUtilities.SourceFileAttributionDao
{
    /// <summary>
    /// The source file attributions of the toolkit's Audit Sources, from the WorkbookQA (or MDS) source-attribution API:
    /// signed in with the API token, or with the user's JWT where there is no token.
    /// </summary>
    public class WorkbookQaSourceFileAttributionDao : ResearchUtilities.DatabaseInteractions.SourceFileAttribution.SourceFileAttributionDao
    {
        public WorkbookQaSourceFileAttributionDao(ILogger logger, string apiBaseUrl, string token, HttpClient httpClient, string userJwt)
            : base(apiBaseUrl, string.IsNullOrEmpty(token) ? userJwt : token, logger, httpClient)
        {
        }
    }
}
