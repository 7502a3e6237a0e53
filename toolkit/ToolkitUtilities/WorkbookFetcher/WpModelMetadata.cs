/*
 * Resolves a model's name, version and download URL by sending hand-built GraphQL queries to a
 * configured endpoint. Both public lookups build a query string, log it and pass it to
 * CallWpAndWrapExceptions. That method sends the query through the GraphQL client and turns
 * transport failures, authentication errors and permission errors into toolkit exceptions. It then
 * flattens the nested ModelResult into a WpModelMetadata. A null DownloadUrl in the result means
 * no matching variant was returned, and callers treat that as not available.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using GraphQL.Client.Abstractions;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

namespace ToolkitUtilities.WorkbookFetcher
{
    /// <summary>
    /// Flattened lookup result. Any property may be null when the series, the model or the variant
    /// is absent from the response.
    /// </summary>
    public class WpModelMetadata
    {
        [JsonProperty("name")]
        public String ModelName { get; set; }

        [JsonProperty("downloadUrl")]
        public Uri DownloadUrl { get; set; }

        [JsonProperty("version")]
        public String Version { get; set; }
    }

    public class WpModelMetadataRepository : IWpModelMetadataRepository
    {
        /// <summary>
        /// Read once per process from the app setting model_workbooks_url. A built-in address is
        /// used when that setting is absent.
        /// </summary>
        private static readonly String BaseUrl = System.Configuration.ConfigurationManager.AppSettings["model_workbooks_url"] ?? "https://app.modelvendor.example/model-workbooks";
        /// <summary>
        /// These values are written unquoted into the driversWorksheets query argument, so they act
        /// as enum literals.
        /// </summary>
        private const string DriversWorksheetVariantType = "STANDARD_FCF";
        private const string NoDriversWorksheetVariantType = "NULL";

        private readonly Serilog.ILogger logger;
        private readonly IGraphQLClient graphQLClient;

        /// <summary>
        /// Without an injected client, a GraphQLHttpClient is built with the JWT as a default
        /// bearer header. The token is then fixed for this instance's lifetime.
        /// </summary>
        public WpModelMetadataRepository(
            string jwt, 
            Serilog.ILogger logger, 
            IGraphQLClient client = null)
        {
            this.logger = logger;

            this.graphQLClient = client ?? CreateDefaultGraphQLClient(jwt);
        }

        public async Task<WpModelMetadata> GetLatestModelMetadataAsync(String csin, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            var queryString = GetLatestModelQueryString(csin, includeDriversWorksheet, periodOrderType, modelColorScheme);
            logger.Information("Query for fetching latest model metadata: " + queryString);

            return await CallWpAndWrapExceptions(queryString);
        }

        /// <summary>
        /// Same flow as the latest-model lookup, except that the model is chosen by its version
        /// string.
        /// </summary>
        public async Task<WpModelMetadata> GetModelMetadataAsync(String csin, String modelVersion, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            var queryString = GetModelQueryString(csin, modelVersion, includeDriversWorksheet, periodOrderType, modelColorScheme);
            logger.Information("Query for fetching model metadata: " + queryString);

            return await CallWpAndWrapExceptions(queryString);
        }

        private static IGraphQLClient CreateDefaultGraphQLClient(String jwt)
        {
            return new GraphQLHttpClient(BaseUrl, new NewtonsoftJsonSerializer())
            {
                HttpClient =
                {
                    DefaultRequestHeaders = { { "Authorization", "Bearer " + jwt } }
                }
            };
        }

        /// <summary>
        /// csin is escaped and quoted. periodOrderType is inserted as it stands, so it must already
        /// be a valid GraphQL enum literal. Aliasing latestModel as model and variantsByDimensions
        /// as variants lets both queries deserialize into the same ModelResult shape.
        /// </summary>
        private static String GetLatestModelQueryString(String csin, Boolean driversWorksheet, String periodOrderType, String modelColorScheme)
        {
            var query = $@" query {{
                    modelSeries(id: ""{EscapeQueryStringValue(csin)}"") {{
                        model: latestModel {{
                            name,
                            version,
                            variants: variantsByDimensions(periodOrder: {periodOrderType},
                                    driversWorksheets: {DriversWorksheetsParameter(driversWorksheet)},
                                    theme: {ModelColorSchemeParameter(modelColorScheme)}) {{
                                downloadUrl
                            }}
                        }}
                    }}
                }}";

            return query;
        }

        /// <summary>
        /// Unlike the latest-model query, this one does not select version, so Version in the
        /// result is null.
        /// </summary>
        private static String GetModelQueryString(String csin, String modelVersion, Boolean driversWorksheet, String periodOrderType, String modelColorScheme)
        {
            var query = $@" query {{
                    modelSeries(id: ""{EscapeQueryStringValue(csin)}"") {{
                        model: modelByVersion(version: ""{EscapeQueryStringValue(modelVersion)}"") {{
                            name,
                            variants: variantsByDimensions(periodOrder: {periodOrderType},
                                    driversWorksheets: {DriversWorksheetsParameter(driversWorksheet)},
                                    theme: {ModelColorSchemeParameter(modelColorScheme)}) {{
                                downloadUrl
                            }}
                        }}
                    }}
                }}";

            return query;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again; for example a"b becomes a\"b. Null stays null, and interpolation
        /// then inserts an empty string between the quotes.
        /// </summary>
        private static string EscapeQueryStringValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private static string DriversWorksheetsParameter(bool includeDriversWorksheet)
        {
            if (!includeDriversWorksheet)
            {
                return NoDriversWorksheetVariantType;
            }

            return DriversWorksheetVariantType;
        }

        /// <summary>
        /// Upper-cases the scheme to form an enum literal, for example dark becomes DARK. A null
        /// scheme throws NullReferenceException while the query is being built.
        /// </summary>
        private static string ModelColorSchemeParameter(string modelColorScheme)
        {
            return modelColorScheme.ToUpper();
        }

        /// <summary>
        /// Any exception while sending, whether from the network or from deserialization, becomes
        /// BaseWpErrorException with the original as its inner exception. Response errors are
        /// checked for an extension value of UNAUTHENTICATED first, then FORBIDDEN. Any other
        /// errors are only logged, and the method still returns whatever data came back.
        /// </summary>
        private async Task<WpModelMetadata> CallWpAndWrapExceptions(String queryString)
        {
            GraphQLResponse<ModelResult> response;

            try
            {
                response = await this.SendQueryAsync<ModelResult>(queryString);
                logger.Information("WP call returned successfully");
            }
            catch(Exception e)
            {
                // These exceptions are mostly network related (which we don't fully understand) +
                // any GraphQl exception is a contract mismatch (also undesirable)
                throw new BaseWpErrorException($"Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, e);
            }
            
            // Errors can arrive alongside a successful transport call, so they are inspected
            // separately from the catch above.
            if (response.Errors?.Count() > 0)
            {
                logger.Error("WP API Returned with errors");

                if(response.Errors.FirstOrDefault(err => err.Extensions?.Count > 0 && err.Extensions.ContainsValue("UNAUTHENTICATED")) != null)
                    throw new AuthenticationErrorException(response.Errors, "User is not authenticated or user is expired.");

                if (response.Errors.FirstOrDefault(err => err.Extensions?.Count > 0 && err.Extensions.ContainsValue("FORBIDDEN")) != null)
                    throw new ForbiddenException(response.Errors, "User does not have required permissions.");
 
            }

            // SingleOrDefault gives null when the variants list is empty or null. It throws
            // InvalidOperationException when more than one variant matches, and that exception is
            // not wrapped because it is outside the try.
            return new WpModelMetadata
            {
                ModelName = response.Data?.Series?.Model?.ModelName,
                DownloadUrl = response.Data?.Series?.Model?.Variants?.SingleOrDefault()?.DownloadUrl,
                Version = response.Data?.Series?.Model?.Version,
            };
        }

        /// <summary>
        /// Sends the query with no operation name and no variables, so every value must already be
        /// embedded in the query string.
        /// </summary>
        private async Task<GraphQLResponse<T>> SendQueryAsync<T>(string queryString)
        {
            var request = new GraphQLRequest(queryString, null, null);
            return await graphQLClient.SendQueryAsync<T>(request);
        }
    }

    /// <summary>
    /// Mirrors the shape of the response JSON: modelSeries, then model, then a list of variants
    /// each holding downloadUrl. The model and variants names match the aliases used in both query
    /// strings.
    /// </summary>
    public class ModelResult
    {
        [JsonProperty("modelSeries")]
        public ModelSeries Series { get; set; }

        public class ModelSeries
        {
            [JsonProperty("model")]
            public WpModel Model { get; set; }

            public class WpModel
            {
                [JsonProperty("name")]
                public String ModelName { get; set; }

                [JsonProperty("variants")]
                public List<ModelVariant> Variants { get; set; }

                [JsonProperty("version")]
                public String Version { get; set; }


                public class ModelVariant
                {
                    [JsonProperty("downloadUrl")]
                    public Uri DownloadUrl { get; set; }
                }
            }
        }
    }
}
