/*
 * Downloads model workbooks as Excel bytes and writes them to disk. FetchNewAndOriginalFiles runs
 * two lookups at the same time: one for the latest model and one for a given version, each
 * resolved through the metadata repository. DownloadFileBytes then fetches each URL through the
 * shared REST client, sending the JWT as a bearer token. ProcessFileDownloadResponse maps the HTTP
 * status to a result or a toolkit exception; an unlisted status returns an empty result, which
 * gets one more attempt. Both downloads are saved under " - New" and " - Original" postfixes, and
 * the two paths are returned together.
 */
using FileManagement;
using RestSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using ToolkitUtilities.DiagnosticEvents;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.Logging;

namespace ToolkitUtilities.WorkbookFetcher
{
    public class WorkbookFetcher : IWorkbookFetcher
    {
        /// <summary>
        /// These postfixes keep the two copies of the same model apart in one directory. They reach
        /// GetModelFileName through SaveResponseToFile.
        /// </summary>
        const string OriginalWorkbookPostfix = " - Original";
        const string NewWorkbookPostfix = " - New";

        private readonly string jwt;
        private readonly Serilog.ILogger logger;
        private readonly IRestClient restClient;
        private readonly IWpModelMetadataRepository metadataRepo;

        /// <summary>
        /// The repository and REST client arguments replace the defaults when given. When null,
        /// defaults are built, and the default repository receives the same JWT.
        /// </summary>
        public WorkbookFetcher(string jwt, Serilog.ILogger logger, IWpModelMetadataRepository metadataRepo = null, IRestClient restClient = null)
        {
            this.jwt = jwt;
            this.logger = logger;

            this.metadataRepo = metadataRepo ?? new WpModelMetadataRepository(jwt, logger);
            this.restClient = restClient ?? new RestClient();
        }

        /// <summary>
        /// A null or empty postfix gives "&lt;modelName&gt;.xlsx". Otherwise the name and postfix
        /// first go through FileNameUtils.BuildPostfixFileName, and ".xlsx" is appended to its
        /// result.
        /// </summary>
        public static String GetModelFileName(String modelName, String postFix = "")
        {
            return string.IsNullOrEmpty(postFix) ? $"{modelName}.xlsx" : $"{FileNameUtils.BuildPostfixFileName(modelName, postFix)}.xlsx";
        }

        /// <summary>
        /// Blocks the caller until both downloads finish. Nothing is written to disk unless both
        /// succeed, because any failure is thrown again before the save step.
        /// </summary>
        public NewAndOriginalPaths FetchNewAndOriginalFiles(String saveDir, String csin, QuavaNix.Construct.ModelVersion modelVersion, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            var timer = System.Diagnostics.Stopwatch.StartNew();

            // Both tasks start at once on the thread pool and share this instance's REST client
            // and repository.
            var newResponseTask = Task.Run(() => GetNewExcelFileBytes(csin, periodOrderType, includeDriversWorksheet, modelColorScheme));
            var originalResponseTask = Task.Run(() => GetOriginalExcelFileBytes(csin, modelVersion, periodOrderType, includeDriversWorksheet, modelColorScheme));

            try
            {
                // If either task faulted, WaitAll throws an AggregateException only after both
                // have completed.
                Task.WaitAll(newResponseTask, originalResponseTask);
            }
            catch (AggregateException ex)
            {
                // Every path through the loop body throws, so only the first inner exception is
                // ever handled.
                foreach (var e in ex.InnerExceptions)
                {
                    // An inner toolkit exception with error code 4.4.29 is replaced by a
                    // DownloadLimitExceededException carrying a user-facing message. Any other
                    // failure is logged and thrown again as itself.
                    if (e is BaseToolkitException &&
                        ((BaseToolkitException)e).ErrorCode.Equals("4.4.29"))
                    {
                        throw new DownloadLimitExceededException("It's likely that you've hit your download limit. The Updater requires sufficient downloads to successfully run.");
                    }

                    logger.Warning(e, "Exception occured during downloading files");
                    if (e is FileDownloadErrorException fileDownloadEx)
                    {
                        logger.Warning($"Download error response: {fileDownloadEx.Response?.ResponseStatus} - {fileDownloadEx.Response?.ErrorMessage}");
                    }

                    // Callers receive the inner exception itself rather than the
                    // AggregateException.
                    throw e;
                }

            }

            logger.Information("Downloaded new+original models in {elapsedMs} ms", timer.ElapsedMilliseconds);

            // Reading Result does not block here, because WaitAll returned normally and so both
            // tasks completed without fault.
            var newFilePath = this.SaveResponseToFile(newResponseTask.Result, saveDir, NewWorkbookPostfix);
            var originalFilePath = this.SaveResponseToFile(originalResponseTask.Result, saveDir, OriginalWorkbookPostfix);

            this.logger.Information("Wrote new+original models to disk");

            return new NewAndOriginalPaths {
                NewWorkbookPath = newFilePath,
                OriginalWorkbookPath = originalFilePath
            };
        }

        /// <summary>
        /// Looks up the latest model's metadata, then downloads it. A null result or a null
        /// DownloadUrl throws NewNotOnWpException before any HTTP request is made.
        /// </summary>
        public async Task<FileDownloadedResponse> GetNewExcelFileBytes(String csin, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            var model = await metadataRepo.GetLatestModelMetadataAsync(csin, periodOrderType, includeDriversWorksheet, modelColorScheme);
            logger.Information($"Query response for latest model metadata: {{ ModelName: {model?.ModelName}, , Version: {model?.Version}, DownloadUrl: {model?.DownloadUrl} }}");
            if (model == null || model.DownloadUrl == null)
            {
                throw new NewNotOnWpException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage);
            }
            return await DownloadFileBytes(model, "New");
        }

        public async Task<FileDownloadedResponse> GetOriginalExcelFileBytes(String csin,
                                                    QuavaNix.Construct.ModelVersion modelVersion,
                                                    String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            // The version enum is sent as its ToString() text to select that model version.
            var model = await metadataRepo.GetModelMetadataAsync(csin, modelVersion.ToString(), periodOrderType, includeDriversWorksheet, modelColorScheme);

            logger.Information($"Query response for original model metadata: {{ ModelName: {model?.ModelName}, Version: {model?.Version}, DownloadUrl: {model?.DownloadUrl} }}");
            
            if (model == null || model.DownloadUrl == null)
            {
                throw new OriginalNotOnWpException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage);
            }

            return await DownloadFileBytes(model, "Original");
        }

        /// <summary>
        /// Only checks that metadata for this version resolves to a download URL; nothing is
        /// downloaded. Repository failures are taken out of the AggregateException and thrown again
        /// unwrapped.
        /// </summary>
        public Boolean IsWorkbookAvailableOnWp(String csin, QuavaNix.Construct.ModelVersion modelVersion, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme)
        {
            var task = Task.Run(() => metadataRepo.GetModelMetadataAsync(csin, modelVersion.ToString(), periodOrderType, includeDriversWorksheet, modelColorScheme));

            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                foreach (var e in ex.InnerExceptions)
                {
                    throw e;
                }
            }

            var metadata = task.Result;
            return metadata != null && metadata.DownloadUrl != null;
        }

        /// <summary>
        /// Makes at most two attempts. A second attempt happens only when
        /// ProcessFileDownloadResponse returns an empty result, meaning the status was not one it
        /// names. Named error statuses throw on the first attempt. After two empty results,
        /// FileDownloadErrorException carries the last response. The caller must pass a model with
        /// a non-null DownloadUrl.
        /// </summary>
        public async Task<FileDownloadedResponse> DownloadFileBytes(WpModelMetadata model, String workbookType)
        {
            int retryAttempts = 2;
            IRestResponse response = null;
            for (int attempt = 0; attempt < retryAttempts; attempt++)
            {
                response = await GetDownloadResponseAsync(model.DownloadUrl.ToString());
                var fileDownloadedResponse = ProcessFileDownloadResponse(response, model.ModelName);

                // Only the OK branch sets ModelName, so a non-null name marks success. A 200
                // response for a model whose own ModelName is null is therefore also treated as
                // failure and tried again.
                if (fileDownloadedResponse.ModelName != null)
                {
                    logger.Information(new DownloadExcelFileBytesEvent(response));
                    return fileDownloadedResponse;
                }
            }
            throw new FileDownloadErrorException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, response);
        }

        /// <summary>
        /// Sets the shared client's BaseUrl to the full URL and also passes that full URL as the
        /// request resource. The JWT stored by the constructor goes out as a bearer token.
        /// </summary>
        public async Task<IRestResponse> GetDownloadResponseAsync(String resourceUrl)
        {
            restClient.BaseUrl = new Uri(resourceUrl);

            var request = new RestRequest(resourceUrl, Method.GET);

            request.AddHeader("content-type", "application/json");
            request.AddHeader("Authorization", "Bearer " + jwt);

            return await restClient.ExecuteAsync(request);
        }

        /// <summary>
        /// The file name is built from the response's ModelName plus the postfix, then passed
        /// through FileNameUtils.BuildLegalFilePath. Only reading RawBytes and writing the file sit
        /// inside the try, so any failure there, including a null DownloadResponse or null bytes,
        /// becomes SaveDownloadToFileException. The file is overwritten if it exists.
        /// </summary>
        public String SaveResponseToFile(FileDownloadedResponse downloadResponse, String saveDir, String postFix = "")
        {
            var fileName = GetModelFileName(downloadResponse.ModelName, postFix);
            var filePath = FileNameUtils.BuildLegalFilePath(Path.Combine(saveDir, fileName));

            try
            {
                var bytes = downloadResponse.DownloadResponse.RawBytes;
                File.WriteAllBytes(filePath, bytes);

                return filePath;
            }
            catch (Exception e)
            {
                throw new SaveDownloadToFileException("Saving download to file failed.", e);
            }
        }

        /// <summary>
        /// Maps the HTTP status to an outcome. 200 gives a filled result, and 401, 404, 403, 400
        /// and 429 each throw their own exception. Any other status, such as 500, returns a default
        /// struct whose null ModelName makes DownloadFileBytes try again.
        /// </summary>
        private static FileDownloadedResponse ProcessFileDownloadResponse(IRestResponse restResponse, String modelName)
        {
            switch (restResponse.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    return new FileDownloadedResponse
                    {
                        ModelName = modelName,
                        DownloadResponse = restResponse
                    };
                case System.Net.HttpStatusCode.Unauthorized:
                    throw new AuthenticationErrorException(restResponse, $"You must log in before running the Updater.");
                case System.Net.HttpStatusCode.NotFound:
                    throw new ResourceNotFoundException(restResponse, $"Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage);
                case System.Net.HttpStatusCode.Forbidden:
                    throw new UnauthorizedException($"Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, restResponse);
                case System.Net.HttpStatusCode.BadRequest:
                    throw new InvalidRequestedVariantException($"Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, restResponse);
                // Status 429 is matched by casting the integer to HttpStatusCode.
                case (System.Net.HttpStatusCode)429:
                    throw new DownloadLimitExceededException($"You have exceeded your download limit. Would you like to contact Support for assistance?", restResponse);
                default:
                    return new FileDownloadedResponse { };
            }
        }
    }

    /// <summary>
    /// Returned by FetchNewAndOriginalFiles, holding the two paths written by SaveResponseToFile.
    /// </summary>
    public struct NewAndOriginalPaths
    {
        public string NewWorkbookPath { get; set; }
        public string OriginalWorkbookPath { get; set; }
    }

    /// <summary>
    /// The default value, with a null ModelName, is the marker DownloadFileBytes uses to tell an
    /// unsuccessful attempt from a successful one.
    /// </summary>
    public struct FileDownloadedResponse
    {
        public string ModelName { get; set; }
        public IRestResponse DownloadResponse { get; set; }
    }
}
