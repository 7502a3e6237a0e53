/*
 * Calls the WQA source-attribution REST API through an HttpClient configured once in the
 * constructor with a base address, a bearer token and a JSON Accept header. Each call builds a
 * path under "api/source-attribution" and sends the request. A non-success status becomes a logged
 * warning plus false or an empty list rather than an exception. ModifyValueAttributes is composed
 * from the add and delete endpoints.
 */
using ResearchUtilities;
using ResearchUtilities.DatabaseInteractions.Utilities;
using ResearchUtilities.Enums;
using ResearchUtilities.Logging;
using Polly;
using Polly.Retry;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using Serilog;
using QuavaNix;

namespace ResearchUtilities.DatabaseInteractions.SourceFileAttribution
{
    /// <summary>
    /// Dao for handling API calls for the source file attribution system.
    /// </summary>
    public class SourceFileAttributionDao : ISourceFileAttributionDao
    {
        /// <summary>
        /// This relative path is joined to BaseAddress by the standard Uri rules: unless apiBaseUrl
        /// ends with "/", its last path segment is replaced rather than extended.
        /// </summary>
        private const string SourceFileAttributionPath = "api/source-attribution";
        private readonly HttpClient httpClient;
        private readonly ILogger logger;

        public SourceFileAttributionDao(string apiBaseUrl, string jwt, ILogger logger, HttpClient httpClient = null)
        {
            // Gzip and deflate decompression is set up only when this class creates the client. A
            // supplied client is used as given, but its BaseAddress and default headers are
            // overwritten below.
            this.httpClient = httpClient ?? new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip });
            this.httpClient.BaseAddress = new Uri(apiBaseUrl);
            // The token is attached to every request as a default header, so one instance uses one
            // token for its lifetime.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
            this.httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            this.logger = logger;
        }


        public async Task<bool> StoreValueAttributes(List<SourceFileAttributionItem> items)
        {
            var content = new StringContent(JsonConvert.SerializeObject(items), Encoding.UTF8, "application/json");
            // Transport exceptions from PostAsync are not caught here and reach the caller; only
            // HTTP status failures become false.
            var response = await httpClient.PostAsync($"{SourceFileAttributionPath}/add", content);
            var hec = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);

            if (response.IsSuccessStatusCode)
            {
                var responseText = await response.Content.ReadAsStringAsync();
                return true;
            }

            // The warning carries the status code and the response body so the API's rejection
            // reason is logged.
            var err = $"StoreValueAttributes request returned {response.StatusCode}: {response.Content.ReadAsStringAsync().Result}";
            
            hec.LogWarning(logger, err);
            return false;
        }

        public class ValueURL
        {
            public string URL { get; set; }
        }

        public async Task<bool> DeleteValueAttributes(List<SourceFileAttributionItem> items)
        {
            var content = new StringContent(JsonConvert.SerializeObject(items), Encoding.UTF8, "application/json");
            // Mirrors StoreValueAttributes against the delete endpoint, sending the full items
            // rather than only their keys.
            var response = await httpClient.PostAsync($"{SourceFileAttributionPath}/delete", content);
            var hec = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);

            if (response.IsSuccessStatusCode)
            {
                var responseText = await response.Content.ReadAsStringAsync();
                return true;
            }

            var err = $"DeleteValueAttributes request returned {response.StatusCode}: {response.Content.ReadAsStringAsync().Result}";

            hec.LogWarning(logger, err);
            return false;
        }

        /// <summary>
        /// The old WQA Db implementation of SFA API had an endpoint that allowed simultaneous add/update/delete.
        /// Unless there is another reason to modify individual source file attribution items without
        /// having the paired change in v buildup we can delete the add/update/delete endpoints above
        /// in leu of this method.
        /// 
        /// For simplicity, refactored the ModifyValueAttributes to use the existing add and delete endpoints
        /// and Run them simultaneously.
        /// </summary>
        public async Task<bool> ModifyValueAttributes(
            string csin,
            List<SourceFileAttributionItem> itemsToAddOrUpdate,
            List<SourceFileAttributionItem> itemsToDelete)
        {
            // An empty list skips its request and counts as success, so two empty lists return
            // true without any HTTP call. Add and delete run concurrently with no order between
            // them. The csin is not sent, because each item carries its own Csin.
            var taskToAdd = itemsToAddOrUpdate.Any() ? this.StoreValueAttributes(itemsToAddOrUpdate) : Task.FromResult(true);
            var taskToDelete = itemsToDelete.Any() ? this.DeleteValueAttributes(itemsToDelete) : Task.FromResult(true);
            await Task.WhenAll(taskToAdd, taskToDelete);
            // Both tasks have completed after WhenAll, so reading Result here does not block. A
            // false from either makes the whole call false.
            var success = taskToAdd.Result && taskToDelete.Result;
            return success;
        }

        public async Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period)
        {
            // Example: csin "C1" and period "P1" request "api/source-attribution/get/C1/P1".
            var msg = new HttpRequestMessage(HttpMethod.Get, $"{SourceFileAttributionPath}/get/{csin}/{period}");
            var response = await httpClient.SendAsync(msg);
            var hec = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);

            if (response.IsSuccessStatusCode)
            {
                using (StreamReader stream = new StreamReader(response.Content.ReadAsStreamAsync().Result))
                {
                    return JsonConvert.DeserializeObject<List<SourceFileAttributionItem>>(stream.ReadToEnd());
                }
            }
            else
            {
                // An error status returns an empty list, the same as a period with no items, so
                // callers cannot tell the two apart from the return value.
                var err = $"GetAllByCsinAndPeriod({csin}, {period}) returned {response.StatusCode}: {response.Content.ReadAsStringAsync().Result}";
                hec.LogWarning(logger, err);
                return new List<SourceFileAttributionItem>();
            }
        }

        public async Task<bool> UpdateModelVersion(string csin, string sessionId, string modelVersion)
        {
            // The csin argument is not part of the request; the update is addressed only by the
            // session id and model version in the path.
            var msg = new HttpRequestMessage(HttpMethod.Put, $"{SourceFileAttributionPath}/update-model-version/{sessionId}/{modelVersion}/");
            var response = await httpClient.SendAsync(msg);
            var hec = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);
            if (response.IsSuccessStatusCode)
            {
                var responseText = await response.Content.ReadAsStringAsync();
                return true;
            }

            var err = $"UpdateModelVersion request returned {response.StatusCode}: {response.Content.ReadAsStringAsync().Result}";

            hec.LogWarning(logger, err);
            return false;
        }
    }
}
