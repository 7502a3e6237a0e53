/*
 * Queries the Web Portal over GraphQL with a Bearer token, using two endpoints derived from one
 * base URL: /graphql for folder and file listings and /model-workbooks for model series lookups.
 * Each public method creates its own short-lived client, sends a request made by a static builder
 * and unwraps the typed response. The two listing methods page with a cursor, feeding each
 * response's endCursor into the next request until hasNextPage is false and collecting every node
 * into one list. Only the file listing wraps its sends in a retry policy.
 */
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using ResearchUtilities.WebPortal.Constructs;
using static ResearchUtilities.WebPortal.Constructs.GraphqlTypes;
using static ResearchUtilities.WebPortal.Constructs.ModelWorkbookTypes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ResearchUtilities.WebPortal
{
    /// <summary>
    /// Class used to interface between your code and the Web Portal - by providing the API with your Bearer token and a base URL,
    /// you can access the Web Portal's GraphQL and the /model-workbooks endpoint.
    /// </summary>
    public class WebPortalApi : IWebPortalApi
    {
        /// <summary>
        /// Set once here and placed in the Authorization header of every client that
        /// GetGraphQLClient creates.
        /// </summary>
        private readonly string jwt;
        private readonly string WebPortalGraphQlApiUrl;
        private readonly string WebPortalWorkbooksApiUrl;
        private readonly ILogger logger;
        
        /// <param name="jwt">The Bearer token sent with every request.</param>
        /// <param name="webPortalBaseUrl">The base URL of the Web Portal. Note - just the base domain, e.g. no /graphql on the end or similar.</param>
        public WebPortalApi(string jwt, string webPortalBaseUrl, ILogger logger)
        {
            this.jwt = jwt;
            this.logger = logger;
            // Removes at most one trailing slash so the paths join cleanly: "base/" becomes
            // "base", giving "base/graphql" and "base/model-workbooks", while "base//" keeps one
            // slash. A null base URL throws here.
            webPortalBaseUrl = webPortalBaseUrl.EndsWith("/") ? webPortalBaseUrl.Substring(0, webPortalBaseUrl.Length - 1) : webPortalBaseUrl;
            WebPortalGraphQlApiUrl = webPortalBaseUrl + "/graphql";
            WebPortalWorkbooksApiUrl = webPortalBaseUrl + "/model-workbooks";
        }

        /// <summary>
        /// Returns a list of Resources (models) in a given folder
        /// </summary>
        public async Task<List<Resource>> GetFilesByFolderRecursiveAsync(FilesByFolderRecursiveParams apiParams)
        {
            // One client serves every page request and is disposed when the method returns.
            using var graphQLClient = GetGraphQLClient(WebPortalGraphQlApiUrl);
            var resources = new List<Resource>();
            var request = GetFilesByFolderRecursiveRequest(apiParams);

            // Any exception from a send is retried up to three times with a fixed five-second
            // pause, so a page gets at most four attempts. After the fourth failure the exception
            // leaves ExecuteAsync and ends the listing, and the pages already collected are lost.
            var retryIfException = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(3, retrycount => TimeSpan.FromSeconds(5), (response, time, retrycount, context) =>
                {
                    // Report the retry on the console
                    Console.WriteLine($"Request to WP failed number : {retrycount}, retrying..");
                });
            
            Constructs.GraphqlTypes.PageInfo pageInfo;
            // The first pass sends a null cursor, and each later pass uses the previous response's
            // endCursor. For example, 950 matching files at 400 per page take three requests
            // returning 400, 400 and 150 nodes. The console shows 400, 800 and 950, and the loop
            // stops when the third response has hasNextPage false.
            do
            {
                logger.Debug("Calling filesByFolderRecursive with these params: {@ApiParams}", apiParams);
                // Assigned inside the retried lambda so that the successful attempt's value is
                // visible after ExecuteAsync completes.
                GraphQLResponse<Constructs.GraphqlTypes.Query> response = null;
                await retryIfException.ExecuteAsync(async () => 
                { 
                    response = await graphQLClient.SendQueryAsync<Constructs.GraphqlTypes.Query>(request);
                });
                // The null-forgiving operators only silence compiler warnings and do no runtime
                // check.
                resources.AddRange(response!.Data!.filesByFolderRecursive!.edges!.Select(e => e.node!).ToList());
                Console.WriteLine("Models Downloaded: " + resources.Count());

                pageInfo = response.Data.filesByFolderRecursive!.pageInfo!;
                request = GetFilesByFolderRecursiveRequest(apiParams, pageInfo.endCursor);

            } while (pageInfo.hasNextPage);
            
            return resources;
        }
        
        
        /// <summary>
        /// Each property of apiParams fills one query variable, and endCursor becomes the after
        /// argument, which is null for the first page. The page size is fixed at 400.
        /// </summary>
        static GraphQLRequest GetFilesByFolderRecursiveRequest(FilesByFolderRecursiveParams apiParams, string? endCursor = null)
        {
            var request = new GraphQLRequest
            {
                Query =
                    @"
            query reasGetFilesRecursive($id: ID, $nameContains: String, $tickerContains: String, $csin: String, $filename: String, $cursor: String, $limit: Int, $latestVersion: Boolean) {
                filesByFolderRecursive(first: $limit, after: $cursor, folder: $id, nameContains: $nameContains, tickerContains: $tickerContains, csin: $csin, filename: $filename, latestVersion: $latestVersion) {
                    edges {
                        node {
                            name
                            downloadUrl
                            version
                            id
                            updatedBy {
                                id
                                name
                            }
                            folder {
                                id
                                name
                                path
                            }
                            seriesId
                            modelSeries {
                                id
                            }
                            variants{
                              downloadUrl
                              periodOrder
                              theme
                              driversWorksheets
                            }
                        }
                    }
                    pageInfo {
                        hasNextPage
                        endCursor
                    }
                }
            }",
                Variables = new
                {
                    id = apiParams.FolderId,
                    nameContains = apiParams.CompanyNameContains,
                    tickerContains = apiParams.TickerContains,
                    csin = apiParams.Csin,
                    filename = apiParams.FileName,
                    cursor = endCursor,
                    limit = 400, // Max 400
                    latestVersion = apiParams.LatestVersion,
                }
            };
            return request;
        }
        
        /// <summary>
        /// Returns the full necessary folder tree using the GraphQL folderTree query
        /// </summary>
        public async Task<List<Folder>> GetFolderTreeAsync()
        {
            // Uses the same cursor loop as the file listing but with no retry, so the first failed
            // send throws and the folders already read are lost. At 100 folders per page, 250
            // folders take three requests.
            using var graphQLClient = GetGraphQLClient(WebPortalGraphQlApiUrl);
            var folders = new List<Folder>();
            var request = GetFolderTreeRequest();
            Constructs.GraphqlTypes.PageInfo pageInfo;
            do
            {
                var response = await graphQLClient.SendQueryAsync<Constructs.GraphqlTypes.Query>(request);
                folders.AddRange(response!.Data!.folderTree!.edges!.Select(e => e.node).ToList());

                pageInfo = response.Data.folderTree!.pageInfo;
                request = GetFolderTreeRequest(pageInfo.endCursor);
            } while (pageInfo.hasNextPage);
            
            return folders;
        }
        
        /// <summary>
        /// Returns a query used for the folders graph API
        /// </summary>
        static GraphQLRequest GetFolderTreeRequest(string? endCursor = null)
        {
            var request = new GraphQLRequest
            {
                Query =
                    @"
            query reasGetFolderTree($cursor: String, $limit: Int) {
                folderTree(first: $limit, after: $cursor) {
                    edges {
                        cursor
                        node {
                            name
                            path
                            id
                            folderTags
                         	parentFolder {
                         	    id
                                name
                         	}
                        }
                    }
                    pageInfo {
                        hasNextPage
                        endCursor
                    }
                }
            }",
                Variables = new
                {
                    limit = 100, // Max 400
                    cursor  = endCursor
                }
            };
            return request;
        }

        /// <summary>
        /// Returns a list of models for a given CSIN/modelSeries.
        /// </summary>
        public async Task<List<ModelWorkbook>> GetModelWorkbooksByCsinAsync(string csin)
        {
            // Sent to /model-workbooks rather than /graphql, but still as a GraphQL query with the
            // same Bearer header. The CSIN fills the required ID variable, and the whole models
            // list comes back in one unpaged response.
            using var graphQLClient = GetGraphQLClient(WebPortalWorkbooksApiUrl);
            var request = GetModelSeriesRequest(csin);
            var response = await graphQLClient.SendQueryAsync<Constructs.ModelWorkbookTypes.Query>(request);
            return response!.Data!.modelSeries!.models!;
        }
        
        /// <summary>
        /// One query selects both latestModel and the full models list, so both tuple parts come
        /// from the same response. latestModel is nullable and is passed through as received.
        /// </summary>
        public async Task<(ModelWorkbook? latestModel, List<ModelWorkbook> allModelsInSeries)> GetLatestAndAllModelsByCsinAsync(string csin)
        {
            using var graphQLClient = GetGraphQLClient(WebPortalWorkbooksApiUrl);

            var request = GetLatestAndAllModelsRequest(csin);
            var response = await graphQLClient.SendQueryAsync<Constructs.ModelWorkbookTypes.Query>(request);

            return (response!.Data!.modelSeries!.latestModel, response.Data.modelSeries.models!);
        }

        static GraphQLRequest GetModelSeriesRequest(string csin)
        {
            var request = new GraphQLRequest
            {
                Query =
                    @"
            query reasGetModelSeriesQuery($id: ID!){
                modelSeries(id: $id) {
                    models {
                        name,
                        version,
                        csin,
                        variantsByDimensions {
                            downloadUrl
                        }
                    }
                }
            }",
                Variables = new
                {
                    id = csin,
                }
            };

            return request;
        }

        /// <summary>
        /// Same as GetModelSeriesRequest, except that it also selects latestModel together with its
        /// modelUpdatedDatetime.
        /// </summary>
        static GraphQLRequest GetLatestAndAllModelsRequest(string csin)
        {
            var request = new GraphQLRequest
            {
                Query =
@"
            query reasGetLatestAndAllModelsQuery($id: ID!) {
              modelSeries(id: $id) {
                latestModel {
                  name
                  version
                  csin
                  modelUpdatedDatetime
                  variantsByDimensions {
                    downloadUrl
                  }
                }
                models {
                  name
                  version
                  csin
                  variantsByDimensions {
                    downloadUrl
                  }
                }
              }
            }",
                Variables = new
                {
                    id = csin,
                }
            };

            return request;
        }

        /// <summary>
        /// Creates a new client on each call, using the Newtonsoft serializer and the Bearer token
        /// in the HttpClient's default headers. The caller owns the client and must dispose it.
        /// </summary>
        GraphQLHttpClient GetGraphQLClient(string apiEndpoint)
        {
            return new GraphQLHttpClient(apiEndpoint, new NewtonsoftJsonSerializer())
            {
                HttpClient = { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", jwt) } }
            };
        }
    }
    
}
