using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace ToolkitUtilities.SourceFileAttributionDao
{
    /// <summary>
    /// The source file attributions of the toolkit's Audit Sources, from the WorkbookQA (or MDS) source-attribution API
    /// (the endpoint ResearchUtilities' SourceFileAttributionDao reads): signed in with the API token, or with the user's JWT where there is no token.
    /// </summary>
    public class WorkbookQaSourceFileAttributionDao : ISourceFileAttributionDao
    {
        private const string SourceFileAttributionPath = "api/source-attribution";
        private readonly HttpClient httpClient;
        private readonly ILogger logger;

        public WorkbookQaSourceFileAttributionDao(ILogger logger, string apiBaseUrl, string token, HttpClient httpClient, string userJwt)
        {
            this.logger = logger;
            // The given client is changed in place. BaseAddress can only be set before its first
            // request, so the client must not have been used.
            this.httpClient = httpClient ?? new HttpClient();
            this.httpClient.BaseAddress = new Uri(apiBaseUrl);
            // The API token takes precedence, and the user's JWT is used only when the token is
            // null or empty.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", string.IsNullOrEmpty(token) ? userJwt : token);
        }

        public async Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period)
        {
            var response = await httpClient.GetAsync($"{SourceFileAttributionPath}/get/{csin}/{period}");
            // The body is read before the status check so it can be logged on failure.
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                logger.Warning("GetAllByCsinAndPeriod({Csin}, {Period}) returned {StatusCode}: {Body}", csin, period, response.StatusCode, body);
                // Failure yields an empty list, not null, so callers can iterate without checking.
                return new List<SourceFileAttributionItem>();
            }

            // A body of "null" deserializes to null.
            return JsonConvert.DeserializeObject<List<SourceFileAttributionItem>>(body);
        }
    }
}
