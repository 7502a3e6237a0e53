/*
 * Finds model files on the web portal through its API and downloads them to disk using a bearer
 * token. Lookup methods turn tickers, CSINs, file names or company names into DownloadFilter
 * values and map each one to FilesByFolderRecursiveParams. They run the queries through a
 * TransformBlock capped at five in flight and convert each returned Resource into a FileResult or
 * WebPortalResource. DownloadFilesAsync then feeds those results through an ActionBlock capped at
 * twenty. Each download goes through the shared retry policy and DownloadFileAsync, which writes
 * the bytes or maps the status to an exception. Portal folder paths become local subdirectories or
 * colon-separated paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using FileManagement;
using Humanizer;
using MdsRequests.MdsFiles.Constructs;
using Polly;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.WebPortal;
using ResearchUtilities.WebPortal.Constructs;
using static ResearchUtilities.WebPortal.Constructs.GraphqlTypes;
using static ResearchUtilities.WebPortal.Constructs.ModelWorkbookTypes;
using RestSharp;
using Serilog;
using Method = RestSharp.Method;
using Task = System.Threading.Tasks.Task;
using PeriodOrderKind = ResearchUtilities.WebPortal.Constructs.GraphqlTypes.PeriodOrderKind;
using ThemeKind = ResearchUtilities.WebPortal.Constructs.GraphqlTypes.ThemeKind;
using DriversWorksheetsKind = ResearchUtilities.WebPortal.Constructs.GraphqlTypes.DriversWorksheetsKind;

namespace ResearchUtilities.ModelDownload
{
    public class WebPortalModelDownloader : IModelDownloader
    {
        /// <summary>
        /// Sets the degree of parallelism for the ActionBlock in DownloadFilesAsync. The constant
        /// below caps the TransformBlock that runs folder queries.
        /// </summary>
        private const int MaxNumberOfConcurrentDownloads = 20;
        private const int MaxNumberOfConcurrentApiCalls = 5;
        
        private readonly IWebPortalApi webPortalApi;
        private readonly string jwt;
        private readonly ILogger logger;
        /// <summary>
        /// Wraps every HTTP download call. DownloadFileAsync inspects the status only after this
        /// policy returns.
        /// </summary>
        private readonly AsyncPolicy<IRestResponse> modelDownloadPolicy;

        public WebPortalModelDownloader(string jwt, string webPortalBaseUrl, AsyncPolicy<IRestResponse> modelDownloadPolicy, ILogger logger)
        {
            this.jwt = jwt;
            this.modelDownloadPolicy = modelDownloadPolicy;
            this.logger = logger;
            // Builds its own API client from the same token, whereas the other constructor takes
            // an existing IWebPortalApi.
            this.webPortalApi = new WebPortalApi(jwt, webPortalBaseUrl, logger);
        }
        
        public WebPortalModelDownloader(string jwt, IWebPortalApi webPortalApi, AsyncPolicy<IRestResponse> modelDownloadPolicy, ILogger logger)
        {
            this.jwt = jwt;
            this.modelDownloadPolicy = modelDownloadPolicy;
            this.logger = logger;
            this.webPortalApi = webPortalApi;
        }

        public Task DownloadFilesAsync(List<FileResult> files, string destinationFilePath, bool createSubDirs, bool overwriteFiles = false)
        {
            var downloadOptions = new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = MaxNumberOfConcurrentDownloads
            };

            // Each file is handled independently. If one handler throws, the block faults, drops
            // any files not yet processed, and the returned Completion task faults.
            var actionBlock =
                new ActionBlock<FileResult>(fileResult => HandleDownloadLinkAsync(fileResult, destinationFilePath, createSubDirs, overwriteFiles), downloadOptions);

            foreach (var file in files)
            {
                actionBlock.Post(file);
            }

            // Without Complete, the Completion task would never finish, because the block would
            // keep waiting for more posts.
            actionBlock.Complete();

            return actionBlock.Completion;
        }

        /// <summary>
        /// Runs inside the ActionBlock, so up to twenty of these execute at once, each with its own
        /// RestClient.
        /// </summary>
        private async Task HandleDownloadLinkAsync(FileResult fileResult, string folderPath, bool createSubDirs, bool overwriteFiles)
        {
            var destinationDir = PrepareDestinationDirectory(fileResult, folderPath, createSubDirs);
            var baseFileName = fileResult.GetSafeExcelFileName();
            // With overwriteFiles the plain combined path is used, and File.WriteAllBytes in
            // DownloadFileAsync replaces any existing file at that path.
            var filePath = overwriteFiles ? Path.Combine(destinationDir, baseFileName) : FileNameUtils.BuildLegalFilePath(destinationDir, baseFileName);

            var client = new RestClient();
            var request = new RestRequest(fileResult.FileUrl, Method.GET);
            // HttpRequestHeader.Authorization.ToString() gives the header name "Authorization".
            // The value carries the token held since construction.
            request.AddHeader(HttpRequestHeader.Authorization.ToString(), $"Bearer {jwt}");
            await DownloadFileAsync(client, request, filePath, modelDownloadPolicy);
        }
        
        /// <summary>
        /// Downloads a file to local memory from via an API call, then saves it in a destination indicated by the argument folderPath
        /// </summary>
        /// <exception cref="ApiRateLimitException">Surfaced when this API client has encountered too many 429 responses</exception>
        public async Task<string> DownloadFile(WebPortalResource resource, string folderPath, bool createSubDirs)
        {
            var destinationDir = PrepareDestinationDirectory(resource, folderPath, createSubDirs);
            var baseFileName = resource.GetSafeExcelFileName();
            var saveAsFilename = FileNameUtils.BuildLegalFilePath(destinationDir, baseFileName);

            var client = new RestClient();
            var request = new RestRequest(resource.FileUrl, Method.GET);
            request.AddHeader(HttpRequestHeader.Authorization.ToString(), $"Bearer {jwt}");
            await DownloadFileAsync(client, request, saveAsFilename, modelDownloadPolicy);

            // Callers get back the path produced by BuildLegalFilePath, which is the path the
            // bytes were written to.
            return saveAsFilename;
        }

        /// <exception cref="ApiRateLimitException">Surfaced when this API client has encountered too many 429 responses</exception>
        public async Task DownloadFileAsync(IRestClient client, IRestRequest request, string saveAsFilename, AsyncPolicy<IRestResponse> modelDownloadPolicy)
        {
            // The modelDownloadPolicy parameter, not the field, governs this call. The status
            // checks below see only the final response the policy returns.
            var apiRequest = await modelDownloadPolicy.ExecuteAsync(() => client.ExecuteAsync(request));
             logger.Information("{URL} - {HttpStatus}", request.Resource, apiRequest.StatusCode);

            if (apiRequest.StatusCode == HttpStatusCode.OK)
            {
                // Only 200 writes a file. Any other status, including other 2xx codes, ends in one
                // of the exceptions below.
                File.WriteAllBytes(saveAsFilename, apiRequest.RawBytes);
                return;
            }

            // if the api is telling us that we are downloading too fast...
            if (apiRequest.StatusCode == (HttpStatusCode) 429)
            {
                // A 429 with a Retry-After header, matched case-insensitively, becomes
                // ApiRateLimitException. A 429 without that header becomes DownloadLimitException.
                // Both carry the response body.
                if (apiRequest.Headers.Any(h => h.Name.Equals("Retry-After", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ApiRateLimitException(apiRequest.Content);
                }

                throw new DownloadLimitException(apiRequest.Content);
            }

            // All remaining statuses surface as HttpRequestException. Its message holds the
            // resource and status, and its inner exception is the client's ErrorException, if any.
            throw new HttpRequestException($"{request.Resource} - {apiRequest.StatusCode}", apiRequest.ErrorException);
        }

        /// <exception cref="IOException">Surfaced when the destination directory is a file</exception>
        private static string PrepareDestinationDirectory(FileResult file, string baseDirectory, bool createSubDirs)
        {
            // Portal folder paths use '/', so they are rewritten to the local separator. For
            // example, base C:\out with "Asia/Japan" gives C:\out\Asia\Japan on Windows.
            var fullDestinationPath = createSubDirs ? Path.Combine(baseDirectory, file.FolderPath.Replace("/", Path.DirectorySeparatorChar.ToString())) : baseDirectory;
            if (createSubDirs)
            {
                // CreateDirectory builds every missing level and does nothing if the folder
                // already exists. Without createSubDirs, the base directory is returned unchecked
                // and is not created.
                Directory.CreateDirectory(fullDestinationPath);
            }

            return fullDestinationPath;
        }
        
        /// <exception cref="IOException">Surfaced when the destination directory is a file</exception>
        private static string PrepareDestinationDirectory(WebPortalResource resource, string baseDirectory, bool createSubDirs)
        {
            // Applies the same mapping as the FileResult overload, here to a WebPortalResource's
            // folder path.
            var fullDestinationPath = createSubDirs ? Path.Combine(baseDirectory, resource.FolderPath.Replace("/", Path.DirectorySeparatorChar.ToString())) : baseDirectory;
            if (createSubDirs)
            {
                Directory.CreateDirectory(fullDestinationPath);
            }

            return fullDestinationPath;
        }

        public async Task<FileResult?> GetDownloadCandidateByCsinAsync(string csin, bool latestVersion)
        {
            var csins = new List<DownloadFilter>{new DownloadFilter {Csin = csin, LatestVersion = latestVersion}};
            var result = await GetFilesRecursivelyAsync(csins);
            // SingleOrDefault yields null when nothing matches. It throws
            // InvalidOperationException when the query returns more than one file for the CSIN.
            return result.SingleOrDefault();
        }

        public async Task<List<FileResult>> GetDownloadCandidatesByTickersAsync(List<string> tickers, bool latestVersion)
        {
            // Creates one filter per ticker, each setting only the ticker criterion, so each
            // ticker becomes a separate API query.
            var downloadFilters = tickers.Select(ticker => new DownloadFilter {Ticker = ticker, LatestVersion = latestVersion}).ToList();

            return await GetFilesRecursivelyAsync(downloadFilters);
        }

        public async Task<List<FileResult>> GetDownloadCandidatesByFileNamesAsync(List<string> names, bool latestVersion)
        {
            var downloadFilters = names.Select(name => new DownloadFilter {FileName = name, LatestVersion = latestVersion}).ToList();

            return await GetFilesRecursivelyAsync(downloadFilters);
        }

        public async Task<List<FileResult>> GetDownloadCandidatesByCompanyNamesAsync(List<string> companyNames, bool latestVersion)
        {
            var downloadFilters = companyNames.Select(name => new DownloadFilter {CompanyName = name, LatestVersion = latestVersion}).ToList();

            return await GetFilesRecursivelyAsync(downloadFilters);
        }

        public async Task<List<FileResult>> GetDownloadCandidatesByFilterAsync(DownloadFilter downloadFilter)
        {
            // A single filter skips the dataflow block and calls the API directly.
            return await GetFilesRecursivelyAsync(downloadFilter);
        }
        public async Task<List<FileResult>> GetDownloadCandidatesByCsinAsync(string csin)
        {
            // Uses the model workbook endpoint rather than the folder query, so these results
            // carry no FolderPath or CompanyUrl.
            return (await GetModelWorkbooksByCsinAsync(csin)).Select(ConvertModelWorkbookToFileResult).ToList();
        }

        public async Task<List<FileResult>> GetDownloadCandidatesByCsinsAsync(List<string> csins, bool latestVersion)
        {
            var downloadFilters = csins.Select(csin => new DownloadFilter {Csin = csin, LatestVersion = latestVersion}).ToList();
            return await GetFilesRecursivelyAsync(downloadFilters);
        }

        public async Task<List<WebPortalResource>> GetAllWpResourcesByCsin(string csin)
        {
            var param = new FilesByFolderRecursiveParams()
            {
                Csin = csin,
                LatestVersion = false
            };
            // The first query asks for all versions and the second for the latest only. The two
            // lists are concatenated in that order before being reversed.
            var resources = await webPortalApi.GetFilesByFolderRecursiveAsync(param);
            param = new FilesByFolderRecursiveParams()
            {
                Csin = csin,
                LatestVersion = true
            };
            var resourcesLatestVersion = await webPortalApi.GetFilesByFolderRecursiveAsync(param);
            resources.AddRange(resourcesLatestVersion);
            // The reversal of the list order is to represent the natural order in which the webportal displays their modelwbs, i.e. latest version first
            resources.Reverse();
            return resources.Select(ConvertResourceToWebPortalResource).ToList();
        }
        
        private async Task<List<FileResult>> GetFilesRecursivelyAsync(List<DownloadFilter> downloadFilters)
        {
            // A parallelism of five bounds concurrent API queries. The block keeps outputs in
            // input order by default, so each ReceiveAsync below pairs with the filter posted at
            // the same step.
            var extractFileResultsTransform = new TransformBlock<DownloadFilter, List<FileResult>>(GetFilesRecursivelyAsync,
                new ExecutionDataflowBlockOptions {MaxDegreeOfParallelism = MaxNumberOfConcurrentApiCalls});

            var fileResultTasks = new List<Task<List<FileResult>>>();
            foreach (var downloadFilter in downloadFilters)
            {
                extractFileResultsTransform.Post(downloadFilter);
                fileResultTasks.Add(extractFileResultsTransform.ReceiveAsync());
            }
            
            // Complete lets the block finish once all posted filters are processed. If a query
            // throws, the block faults and the pending receives fail, so WhenAll throws.
            extractFileResultsTransform.Complete();

            var result = await Task.WhenAll(fileResultTasks);
            // Results are flattened in filter order. An empty filter list gives an empty list.
            return result.SelectMany(fileResults => fileResults).ToList();
        }

        /// <summary>
        /// Output all files recursively from the folder specified in the filter
        /// </summary>
        private async Task<List<FileResult>> GetFilesRecursivelyAsync(DownloadFilter downloadFilter)
        {
            // Runs inside the TransformBlock for a single filter. Each returned Resource becomes a
            // FileResult through the variant-choosing conversion.
            var param = DownloaderFilterToApiParams(downloadFilter);
            return (await webPortalApi.GetFilesByFolderRecursiveAsync(param)).Select(ConvertResourceToFileResult).ToList();
        }

        public static FilesByFolderRecursiveParams DownloaderFilterToApiParams(DownloadFilter downloadFilter)
        {
            // A missing Folder leaves FolderId null. Company name and ticker map to the API's
            // ...Contains parameters.
            return new FilesByFolderRecursiveParams
            {
                FolderId = downloadFilter.Folder?.Id,
                LatestVersion = downloadFilter.LatestVersion,
                CompanyNameContains = downloadFilter.CompanyName,
                FileName = downloadFilter.FileName,
                Csin = downloadFilter.Csin,
                TickerContains = downloadFilter.Ticker,
            };
        }

        private async Task<List<ModelWorkbook>> GetModelWorkbooksByCsinAsync(string csin)
        {
            return await webPortalApi.GetModelWorkbooksByCsinAsync(csin);
        }
        
        private FileResult ConvertResourceToFileResult(Resource resource)
        {
            string url;
            try
            {
                // Picks the chronological, light-theme variant without drivers worksheets. If
                // variants is null or none match, the resource's own downloadUrl is used.
                url = resource.variants?.SingleOrDefault(v => v.periodOrder == PeriodOrderKind.CHRONOLOGICAL 
                                                              && v.theme == ThemeKind.LIGHT
                                                              && v.driversWorksheets == DriversWorksheetsKind.NULL)?.downloadUrl
                      ?? resource.downloadUrl;
            }
            catch (Exception e)
            {
                // SingleOrDefault throws when more than one variant matches. This handler falls
                // back to the default URL and logs a warning instead of failing the conversion.
                url = resource.downloadUrl;
                logger.Warning(e, "Model download variant failed, default variant is being used");
            }
            
            // CompanyUrl is set to the same chosen URL as FileUrl.
            return new FileResult
            {
                FileName = resource.name,
                FileUrl = url,
                ModelVersionString = resource.version,
                Csin = resource.modelSeries?.id,
                FolderPath = resource.folder.path,
                CompanyUrl = url,
            };
        }

        private WebPortalResource ConvertResourceToWebPortalResource(Resource resource)
        {
            // Unlike ConvertResourceToFileResult, this always takes the resource's default
            // downloadUrl and ignores variants.
            return new WebPortalResource
            {
                FileName = resource.name,
                FileUrl = resource.downloadUrl,
                ModelVersion = resource.version,
                Csin = resource.modelSeries?.id,
                FolderPath = resource.folder.path,
                UploaderName = resource.updatedBy.name,
                Id = resource.id
            };
        }
        
        private FileResult ConvertModelWorkbookToFileResult(ModelWorkbook modelWorkbook)
        {
            // Single() requires exactly one entry in variantsByDimensions and throws otherwise.
            return new FileResult
            {
                FileName = modelWorkbook.name,
                ModelVersionString = modelWorkbook.version,
                Csin = modelWorkbook.csin,
                FileUrl = modelWorkbook.variantsByDimensions.Single().downloadUrl,
            };
        }

        public async Task<List<Folder>> GetFoldersAsync()
        {
            var webPortalFolders = await webPortalApi.GetFolderTreeAsync();
            // Each portal folder keeps its name and id, and its slash path is converted to the
            // colon form used for MDS.
            var mdsFolders = webPortalFolders.Select(folder => new Folder
            {
                Name = folder.name, Id = folder.id, Path = ConvertToMdsPath(folder.path)
            }).ToList();

            return mdsFolders;
        }

        public async Task<List<Resource>> GetResources(FilesByFolderRecursiveParams param)
        {
            return await webPortalApi.GetFilesByFolderRecursiveAsync(param);
        }

        public async Task<WebPortalResource> GetLatestWpResourceByCsin(string csin)
        {
            var param = new FilesByFolderRecursiveParams
            {
                Csin = csin,
                LatestVersion = true
            };
            var resources = await webPortalApi.GetFilesByFolderRecursiveAsync(param);
            // First() throws InvalidOperationException when the query returns no resource for the
            // CSIN.
            return resources.Select(ConvertResourceToWebPortalResource).First();
        }

        /// <summary>
        /// Converts from webportal's format of "Asia Pacific/Thailand" to MDS's format of "Sectors:Asia Pacific:Thailand"
        /// </summary>
        public static string ConvertToMdsPath(string wpPath)
        {
            if (string.IsNullOrEmpty(wpPath))
            {
                // A null or empty path maps to the root layer alone.
                return "Sectors";
            }
            
            var layers = wpPath.Split('/');
            // Humanizer title-cases each layer, including the prepended root. For example,
            // "europe/germany" gives "Sectors:Europe:Germany".
            return String.Join(":", new List<string>(layers).Prepend("Sectors").Select(s => s.Humanize(LetterCasing.Title)).ToList());
        }
    }
}
