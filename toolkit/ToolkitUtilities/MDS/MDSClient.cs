/*
 * Calls an MDS REST API whose base URL comes from the mds_api_url app setting. Synchronous calls
 * build a URL and fetch it through TryGetMdsResponse with the stored JWT. They then either return
 * the raw content or deserialize it via ParseMdsResponse into MdsResponse<T>. The two async
 * methods work in two steps: they ask the API for a presigned URL, then download it with a bare
 * HttpClient that decompresses gzip or deflate. The remaining types are JSON shapes for these
 * responses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MdsRequests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceFileAttribution;

namespace ToolkitUtilities.MDS
{
    public partial class MDSClient : IMDSClient
    {
        /// <summary>
        /// Read once per instance. It must end with a slash, since every URL builder appends its
        /// path directly, e.g. base + "companies/...".
        /// </summary>
        private readonly string baseUrl = System.Configuration.ConfigurationManager.AppSettings["mds_api_url"] ?? "https://mds.data-service.example/api/";

        private readonly string jwt;

        public MDSClient(string jwt)
        {
            this.jwt = jwt;
        }

        /// <summary>
        /// Uses the same URL as GetCompanyData, but deserializes the body into a list of results
        /// instead of returning raw text.
        /// </summary>
        public MdsResponse<MdsResponseRoot<EquityModelSeries>> GetEquityModelSeries(string lanvoraTicker)
        {
            var url = GetEquityModelSeriesFormattedUrl(lanvoraTicker);
            return ReturnMdsResponse<MdsResponseRoot<EquityModelSeries>>(url, jwt);
        }

        /// <summary>
        /// Makes one request with page_size=500; this method makes no further requests for later
        /// pages.
        /// </summary>
        public MdsResponse<MdsResponseRoot<HistoricalDataPoint>> GetHistoricalDataPoints(string csin, string version,
            string rowName)
        {
            var url = GetHistoricalDataPointsFormattedUrl(csin, version, rowName);
            return ReturnMdsResponse<MdsResponseRoot<HistoricalDataPoint>>(url, jwt);
        }

        public string GetCompanies()
        {
            string content = string.Empty;
            var url = GetCompaniesFormattedUrl();
            var response = TryGetMdsResponse(url, jwt);
            // Any failed response yields an empty string, so callers can't tell a failure from an
            // empty body.
            if (response.IsSuccessful)
            {
                content = response.Content.ToString();
            }

            return content;
        }

        public string GetCompanyData(string lanvoraTicker)
        {
            string content = string.Empty;
            var url = GetEquityModelSeriesFormattedUrl(lanvoraTicker);
            var response = TryGetMdsResponse(url, jwt);
            if (response.IsSuccessful)
            {
                content = response.Content.ToString();
            }

            return content;
        }

        /// <summary>
        /// Virtual entry point for every synchronous request in this class, including the
        /// presigned-URL lookups, so overriding it redirects all of them.
        /// </summary>
        public virtual IRestResponse TryGetMdsResponse(string url, string jwt, string userAgent = null,
            Method method = Method.GET, Dictionary<string, object> queryParameters = null, int? timeout = null)
        {
            return GetMdsResponse(url, jwt, userAgent, method, queryParameters, timeout);
        }

        public virtual MdsResponse<T> ReturnMdsResponse<T>(string url, string jwt, string userAgent = null,
            Method method = Method.GET, Dictionary<string, object> queryParameters = null, bool replace = true,
            int? timeout = null)
        {
            var response = TryGetMdsResponse(url, jwt, userAgent, method, queryParameters, timeout);
            return ParseMdsResponse<T>(response, replace);
        }

        /// <summary>
        /// With replace true, Json.NET builds new objects and lists instead of filling ones a
        /// constructor already created. For example, a list initialized with one item and JSON
        /// holding two ends with 2 items under Replace but 3 under Auto. A failed response or null
        /// content gives an MdsResponse whose Result stays at default.
        /// </summary>
        public virtual MdsResponse<T> ParseMdsResponse<T>(IRestResponse response, bool replace = true)
        {
            if (response.IsSuccessful && response.Content != null)
            {
                var settings = new JsonSerializerSettings()
                {
                    ObjectCreationHandling = replace ? ObjectCreationHandling.Replace : ObjectCreationHandling.Auto,
                };
                return new MdsResponse<T>(response, JsonConvert.DeserializeObject<T>(response.Content, settings));
            }

            return new MdsResponse<T>(response);
        }

        /// <summary>
        /// The request has no resource path of its own; query values are added via ToString, so
        /// none may be null.
        /// </summary>
        public virtual RestRequest GetMdsRequest(string jwt, Method method = Method.GET,
            Dictionary<string, object> queryParameters = null)
        {
            var request = new RestRequest(method);
            request.AddHeader("content-type", "application/json");
            request.AddHeader("Authorization", "Bearer " + jwt);
            request.AddHeader("Accept", "*/*");
            if (queryParameters != null)
            {
                foreach (var k in queryParameters)
                {
                    request.AddQueryParameter(k.Key, k.Value.ToString());
                }

                return request;
            }

            return request;
        }

        public async Task<List<NamesMapping>> GetNameMappings(string csin)
        {
            if (string.IsNullOrWhiteSpace(csin))
            {
                // Rejects a null, empty or whitespace csin before any request is made.
                throw new ArgumentException("csin cannot be null");
            }

            // When the presigned lookup fails this is an empty string, which is passed to GetAsync
            // as is.
            var url = this.GetNamesMappingUrl(csin);
            var handler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
            };

            // Disposing the client also disposes the handler it was built with.
            using var httpClient = new HttpClient(handler);
            // No Authorization header is sent: the presigned URL is fetched without the JWT.
            var response = await httpClient
                .GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<NamesMapping>>(await response.Content
                    .ReadAsStringAsync());
            }

            // A non-success status returns null rather than throwing.
            return null;
        }

        public async Task<List<EquityModelSeries>> GetAllCompaniesEquityModelSeries()
        {
            var url = this.GetAllCompaniesEquityModelSeriesUrl();
            var handler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
            };

            using var httpClient = new HttpClient(handler);
            var response = await httpClient
                .GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<EquityModelSeries>>(await response.Content
                    .ReadAsStringAsync());
            }

            return null;
        }

        private string GetNamesMappingUrl(string csin)
        {
            var url = GetNamesMappingPresignedUrl(csin);
            var response = this.TryGetMdsResponse(url, this.jwt);
            string roundupURL = string.Empty;
            if (response.IsSuccessful)
            {
                // The JSON must hold a time-series-data field; its string value is the presigned
                // URL.
                roundupURL = JObject.Parse(response.Content)["time-series-data"].ToString();
            }

            return roundupURL;
        }

        private string GetAllCompaniesEquityModelSeriesUrl()
        {
            var url = GetEquityModelSeriesAllCompaniesPresignedUrl();
            var response = TryGetMdsResponse(url, this.jwt);
            string roundupURL = string.Empty;
            if (response.IsSuccessful)
            {
                // Same pattern as GetNamesMappingUrl, reading the equity-model-series-data field
                // instead.
                roundupURL = JObject.Parse(response.Content)["equity-model-series-data"].ToString();
            }

            return roundupURL;
        }

        private string GetCompaniesFormattedUrl()
        {
            // Asks only for companies with is_in_coverage=True, returned as CSV rather than JSON.
            return this.baseUrl + $"companies/?is_in_coverage=True&format=csv";
        }

        private string GetEquityModelSeriesFormattedUrl(string lanvoraTicker)
        {
            // The ticker is appended without URL escaping; ticker ABC gives base +
            // equity-model-series/?company_ticker_lanvora=ABC&is_primary=True.
            return this.baseUrl + $"equity-model-series/?company_ticker_lanvora=" + lanvoraTicker + "&is_primary=True";
        }

        private string GetHistoricalDataPointsFormattedUrl(string csin, string version, string rowName)
        {
            // For csin C1, version v2 and row R this builds base +
            // equity-model-series/C1/equity-models/v2/time-series/R/historical-data-points/?page_size=500.
            return this.baseUrl + $"equity-model-series/" + $"{csin}/" +
                   $"equity-models/" + $"{version}/" +
                   $"time-series/" + $"{rowName}/" +
                   $"historical-data-points/?page_size=500";
        }

        private string GetNamesMappingPresignedUrl(string csin)
        {
            // Always asks for the latest model version of the csin's time-series metadata.
            return $"{this.baseUrl}presigned-url/?csin={csin}&type=mds-metadata&model_version=latest&metadata_type=time-series-data";
        }

        private string GetEquityModelSeriesAllCompaniesPresignedUrl()
        {
            return $"{this.baseUrl}presigned-url/?type=mds-metadata&metadata_type=equity-model-series-data";
        }
    }

    /// <summary>
    /// Pairs the raw RestSharp response with the deserialized Result, which stays at default(T)
    /// when the single-argument constructor is used.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MdsResponse<T> : MdsRequests.MdsResponse
    {
        public T Result { get; }

        public MdsResponse(IRestResponse response, T result) : base(response)
        {
            // ResponseStatus hides the base member with new, so code holding this object as
            // MdsRequests.MdsResponse reads the base property, not this copy.
            ResponseStatus = response.ResponseStatus;
            Result = result;
        }

        public MdsResponse(IRestResponse response) : base(response)
        {
            ResponseStatus = response.ResponseStatus;
        }

        /// <summary>
        /// Status of the HTTP exchange
        /// </summary>
        public new ResponseStatus ResponseStatus { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class ModelVersionInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class MdsResponseRoot<T>
    {
        /// <summary>
        /// Results has no JsonProperty, so Json.NET matches the JSON key by name, ignoring case.
        /// </summary>
        public List<T> Results { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Tickers
    {
        /// <summary>
        /// Each attribute maps an identifier key with the exact spelling shown; a missing key
        /// leaves its property null.
        /// </summary>
        [JsonProperty("CapIQ")]
        public string CapIq { get; set; }

        [JsonProperty("FactSet")]
        public string FactSet { get; set; }

        [JsonProperty("Thomson")]
        public string Thomson { get; set; }

        [JsonProperty("Bloomberg")]
        public string Bloomberg { get; set; }

        [JsonProperty("Lanvora")]
        public string Lanvora { get; set; }
    }

    public class SeriesCsin
    {
        /// <summary>
        /// Binds only the csin field; Json.NET ignores other fields by default.
        /// </summary>
        [JsonProperty("csin")]
        public string Csin { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class TimeSeries
    {
        /// <summary>
        /// Nested shape: the unit object, whose unit_type field is read into Unit.
        /// </summary>
        [JsonProperty("unit")]
        public Unit Unit { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Unit
    {
        [JsonProperty("unit_type")]
        public string UnitType { get; set; }
    }
}
