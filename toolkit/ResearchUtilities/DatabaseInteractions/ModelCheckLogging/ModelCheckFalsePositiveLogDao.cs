/*
 * Stores and fetches false-positive log items through a JSON HTTP API that uses a bearer token.
 * Before posting, items are mapped to a flat API model that spreads the index fields into plain
 * properties, and a batch is sent as one JSON array. Reading by csin maps the other way, which
 * rebuilds the index fields and infers their type again. A non-success status code is logged as a
 * warning and not thrown. Adding then simply returns, and fetching yields an empty list.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ResearchUtilities.DatabaseInteractions.ModelCheckLogging
{
    public class ModelCheckFalsePositiveLogDao : IFalsePositiveLogDao
    {
        private const string ModelCheckFalsePositivePath = "api/model-check/false-positive-logs";
        private readonly HttpClient httpClient;
        private readonly ILogger logger;

        /// <summary>
        /// A supplied client has its BaseAddress and default headers set here, so it must not have
        /// sent a request yet, because HttpClient refuses BaseAddress changes after the first send.
        /// Relative paths resolve against the base, so a base address without a trailing slash
        /// loses its last segment.
        /// </summary>
        public ModelCheckFalsePositiveLogDao(string apiBaseUrl, string jwt, ILogger logger, HttpClient httpClient = null)
        {
            this.httpClient = httpClient ?? new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });
            this.httpClient.BaseAddress = new Uri(apiBaseUrl);
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
            this.httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            this.logger = logger;
        }

        /// <summary>
        /// All items go out in a single POST, serialized from their flat API models rather than
        /// from the items themselves.
        /// </summary>
        public virtual async Task Add(IList<FalsePositiveLogItem> logItems)
        {
            var jsonContent = new StringContent(
                JsonConvert.SerializeObject(logItems.Select(ConvertToApiModel)),
                Encoding.UTF8,
                "application/json");

            var response = await httpClient.PostAsync(ModelCheckFalsePositivePath, jsonContent);

            if (response.IsSuccessStatusCode)
            {
                var postResult = await response.Content.ReadAsStringAsync();
            }
            else
            {
                // A non-success status only logs the code and the body, blocking on the body read.
                // The returned task still completes normally.
                logger.Warning("Create model check positive log returned {HttpStatus}: {Reason}",
                    response.StatusCode,
                    response.Content.ReadAsStringAsync().Result);
            }
        }

        public virtual async Task<List<FalsePositiveLogItem>> GetAllByCsin(string csin)
        {
            // A null, empty or whitespace csin returns an empty list without sending any request.
            if (string.IsNullOrWhiteSpace(csin))
            {
                return new List<FalsePositiveLogItem>();
            }

            // The csin forms the last path segment of the GET.
            var request = new HttpRequestMessage(HttpMethod.Get, $"{ModelCheckFalsePositivePath}/{csin}");
            var response = await httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return Deserialize(response);
            }

            // A non-success status is logged and turned into an empty list, so callers cannot tell
            // a failure from a csin that has no items.
            logger.Warning(
                "Get model check false positive log by CSIN ({Csin}) returned {HttpStatus}: {Reason}",
                csin,
                response.StatusCode,
                response.Content.ReadAsStringAsync().Result);

            return new List<FalsePositiveLogItem>();
        }

        private List<FalsePositiveLogItem> Deserialize(HttpResponseMessage response)
        {
            // The body is read synchronously, by blocking on the stream task.
            using var sr = new StreamReader(response.Content.ReadAsStreamAsync().Result);
            var data = sr.ReadToEnd();

            var apiModels = JsonConvert.DeserializeObject<List<ModelCheckFalsePositiveLogApiModel>>(data);
            return apiModels.Select(ConvertFromApiModel).ToList();
        }

        public static ModelCheckFalsePositiveLogApiModel ConvertToApiModel(FalsePositiveLogItem logItem)
        {
            return new ModelCheckFalsePositiveLogApiModel
            {
                CompanySpecificName = logItem.IndexFields.CompanySpecificName,
                Csin = logItem.IndexFields.Csin,
                DefinedName = logItem.IndexFields.DefinedName,
                HasAnalystPermission = logItem.HasAnalystPermission,
                HasSuperUserPermission = logItem.HasSuperUserPermission,
                Period = logItem.IndexFields.Period,
                WorksheetName = logItem.IndexFields.WorksheetName,
                ReportingDate = logItem.ReportingDate,
                ReportingUser = logItem.ReportingUser,
                ModelCheckId = logItem.ModelCheckId
            };
        }

        /// <summary>
        /// Permission flags that are null in the API model become false. The constructor rebuilds
        /// IndexFields, so Type is inferred again rather than read from the API.
        /// </summary>
        public static FalsePositiveLogItem ConvertFromApiModel(ModelCheckFalsePositiveLogApiModel apiModel)
        {
            return new FalsePositiveLogItem(
                apiModel.ReportingDate,
                apiModel.ModelCheckId,
                apiModel.ReportingUser,
                apiModel.Csin,
                apiModel.WorksheetName,
                apiModel.CompanySpecificName,
                apiModel.Period,
                apiModel.DefinedName,
                apiModel.HasAnalystPermission.GetValueOrDefault(),
                apiModel.HasSuperUserPermission.GetValueOrDefault());
        }

        /// <summary>
        /// Nullable flags let JSON that omits a permission, or sets it to null, deserialize without
        /// error. The init-only setters fix each value once the model is built.
        /// </summary>
        public struct ModelCheckFalsePositiveLogApiModel
        {
            public string CompanySpecificName { get; init; }
            public string Csin { get; init; }
            public string DefinedName { get; init; }
            public bool? HasAnalystPermission { get; init; }
            public bool? HasSuperUserPermission { get; init; }
            public string Period { get; init; }
            public string WorksheetName { get; init; }
            public DateTime ReportingDate { get; init; }
            public string ReportingUser { get; init; }
            public string ModelCheckId { get; init; }
        }
    }
}
