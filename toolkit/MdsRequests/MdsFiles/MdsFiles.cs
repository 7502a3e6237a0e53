/*
 * Lists and downloads Excel model files from the excel-files endpoint. GetFileResults pages
 * through the listing by following each page's Next link. GetLatestFile and the bulk methods pass
 * each FileResult to HandleDownloadLinkAsync, which builds a target path from name, optional
 * postfix and optional subfolder. It then calls DownloadFileAsync, which writes the bytes through
 * SaveResponseToFile. Picking a free name and creating the file share one instance lock, so
 * concurrent downloads through the same object do not claim the same name.
 */
using MdsRequests.Auth;
using MdsRequests.MdsFiles.Constructs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using RestSharp;

namespace MdsRequests.MdsFiles
{
    // multiple inheritance is not allowed, and several other classes inherit specific functionality from MdsRequestsBase

    public class MdsFiles : MdsRequestsBase
    {
        /// <summary>
        /// Instance field, so only saves made through the same MdsFiles object are serialized;
        /// separate instances writing to one folder are not.
        /// </summary>
        private readonly object fileCreationLock = new object();
        public static readonly string ExcelFilesBaseUrl = $"{MdsBaseProps.BaseInternalApiUrl}excel-files/";
        /// <summary>
        /// Matches a year/month/day path segment such as 2021/3/15, which GetCleanedFileName strips
        /// from URL-derived names.
        /// </summary>
        private static readonly Regex DateRegex = new Regex(@"\d{4}/\d{1,2}/\d{1,2}");
        private const string S3Url = "https://lanvora-model-data-system.s3.amazonaws.com/production/models/";

        /// <summary>
        /// Becomes the ActionBlock's MaxDegreeOfParallelism, capping how many
        /// HandleDownloadLinkAsync calls run at once.
        /// </summary>
        private const int MaxNumberOfConcurrentDownloads = 200;

        /// <summary>
        /// Queries and downloads the latest release version of a model and returns the model file path
        /// </summary>
        /// <param name="jwt"></param>
        /// <param name="csin"></param>
        /// <param name="userAgent"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public MdsResponse<string> GetLatestFile(string jwt,
            string csin,
            string folderPath,
            string postFix = null,
            string userAgent = null,
            int? timeout = null)
        {
            // Only the csin filter is sent; the first result the server returns is the one
            // downloaded.
            var filterParams = new Dictionary<string, object>() {{QueryParams.FilterCsinIs, csin}};

            var latestModelResponse =
                ReturnMdsResponse<FilesRootObject>(ExcelFilesBaseUrl, jwt, userAgent,
                    queryParams: filterParams, timeout: timeout);

            // A failed call, a null body or an empty result list all fall through to the listing
            // response with a null path.
            if (latestModelResponse.IsSuccessful
                && latestModelResponse.Result != null
                && latestModelResponse.Result.Results.Count > 0)
            {
                var downloadFile = latestModelResponse.Result.Results[0];
                // createSubDirs is false, so folderPath must already exist; Wait blocks the caller
                // and rethrows a failed download as an AggregateException.
                var downloadTask = Task.Run(() => HandleDownloadLinkAsync(downloadFile, folderPath, false, postFix));
                downloadTask.Wait();

                // Carries the download's HTTP response, not the listing's; the result is the saved
                // path, or an empty string when the status was not 200.
                return new MdsResponse<string>(downloadTask.Result.Response, downloadTask.Result.Result);
            }

            return new MdsResponse<string>(latestModelResponse.Response, null);
        }

        /// <summary>
        /// Queries all results by following "Next" link until null
        /// </summary>
        /// <param name="jwt"></param>
        /// <param name="queryParams">Query Parameters to filter on.
        /// Use the class: QueryParams to set valid query Keys</param>
        /// <param name="userAgent"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public MdsResponse<List<FileResult>> GetFileResults(string jwt, string baseUrl,
            Dictionary<string, object> queryParams = null, string userAgent = null,
            int? timeout = null)
        {
            var modelResponse =
                ReturnMdsResponse<FilesRootObject>(baseUrl, jwt, userAgent, queryParams: queryParams, timeout: timeout);

            var results = new List<FileResult>();
            if (modelResponse.IsSuccessful && modelResponse.Result != null)
            {
                var responseRoot = modelResponse.Result;
                results.AddRange(responseRoot.Results);
                // Later pages are requested by their Next URL alone, without passing queryParams
                // again.
                while (responseRoot?.Next != null)
                {
                    var nextResult = ReturnMdsResponse<FilesRootObject>(responseRoot.Next, jwt, userAgent,
                        timeout: timeout);
                    if (nextResult.IsSuccessful && nextResult.Result != null)
                    {
                        responseRoot = nextResult.Result;
                        results.AddRange(responseRoot.Results);
                    }
                    else
                    {
                        // A failed page stops paging and returns what was gathered with that
                        // page's response, e.g. pages of 50 and 50 then a failure give 100 items.
                        return new MdsResponse<List<FileResult>>(nextResult.Response, results);;
                    }
                }
            }

            // After successful paging this still carries the first page's response; if the first
            // call failed the list is empty.
            return new MdsResponse<List<FileResult>>(modelResponse.Response, results);;
        }

        public async Task DownloadFilesWithoutResponsesAsync(List<FileResult> fileResults, string folderPath,
            bool createSubDirs = false, string filenamePostFix = null)
        {
            /* 
            * Download in parallel as opposite to sequentually
            * It's heavily retricted by I/O so limit to MaxNumberOfConcurrentDownloads. Also there is no need to use Task.WhenAll because we doesn't need to return any result here
            * requires NuGet System.Threading.Tasks.Dataflow
            */
            var actionBlock = new ActionBlock<FileResult>(fileResult => HandleDownloadLinkAsync(fileResult, folderPath, createSubDirs, filenamePostFix),
                new ExecutionDataflowBlockOptions
                {
                    MaxDegreeOfParallelism = MaxNumberOfConcurrentDownloads
                });

            foreach (var fileResult in fileResults)
            {
                actionBlock.Post(fileResult);
            }

            // Complete tells the block no more items will come; without it Completion never
            // finishes and the await hangs.
            actionBlock.Complete();
            // An exception from any download faults the block, so this await rethrows it and items
            // still queued are not processed.
            await actionBlock.Completion;
        }

        [Obsolete("DownloadFilesWithoutResponsesAsync performs much better when downloading many files")]
        public async Task<List<MdsResponse<string>>> DownloadFilesAsync(List<FileResult> fileResults, string folderPath,
            bool createSubDirs = false, string filenamePostFix = null)
        {
            // Every download starts at once with no cap on concurrency.
            var tasks = new List<Task<MdsResponse<string>>>();
            foreach (var fileResult in fileResults)
            {
                tasks.Add(HandleDownloadLinkAsync(fileResult, folderPath, createSubDirs, filenamePostFix));
            }

            await Task.WhenAll(tasks);

            // WhenAll has already rethrown any failure, so Result does not block here and
            // responses keep the order of fileResults.
            return tasks.Select(x => x.Result).ToList();
        }

        /// <summary>
        /// Will Save the file to disk with the desiredFilePath param
        /// </summary>
        /// <param name="resourceAddress"></param>
        /// <param name="desiredFilePath">provide entire file path along with name and extension</param>
        /// <returns></returns>
        public virtual async Task<MdsResponse<string>> DownloadFileAsync(string resourceAddress, string desiredFilePath)
        {
            var httpResponse = await GetDownloadResponseAsync(resourceAddress);

            // Only 200 counts as success; any other status writes nothing and returns an empty
            // path alongside the response.
            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return new MdsResponse<string>(httpResponse, string.Empty);
            }

            // The saved path can differ from desiredFilePath, e.g. "model (1).xlsx" when
            // "model.xlsx" already exists.
            var filePath = SaveResponseToFile(desiredFilePath, httpResponse);

            return new MdsResponse<string>(httpResponse, filePath);
        }
        
        /// <summary>
        /// Returns the file as byte[]
        /// </summary>
        /// <param name="resourceAddress"></param>
        /// <returns></returns>
        public virtual async Task<MdsResponse<byte[]>> DownloadFileAsync(string resourceAddress)
        {
            var httpResponse = await GetDownloadResponseAsync(resourceAddress);   
                 
            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return new MdsResponse<byte[]>(httpResponse, new byte[0]);
            }

            // Returns the body in memory; nothing is written to disk.
            return new MdsResponse<byte[]>(httpResponse, httpResponse.RawBytes);
        }

        public virtual string SaveResponseToFile(string saveAs, IRestResponse response)
        {
            FileStream fs = null;
            string desiredPath;
            try
            {
                //locking the thread to prevent two files with the same name being opened concurrently
                lock (fileCreationLock)
                {
                    // Choosing the name and creating the file both sit inside the lock: CreateNew
                    // puts the name on disk before another thread runs GetUnusedFilePath.
                    // CreateNew throws IOException if the file appeared from outside this lock.
                    desiredPath = GetUnusedFilePath(saveAs);

                    // The call to File.Create() creates the actual file and leaves it open
                    // This ia bug if you are saving the bytes out yourself, you must dispose (.Dispose()), close (.Close()) the stream object.
                    // this will free up the file so other data can be written later as you are doing here.
                    // https://stackoverflow.com/questions/3625658/creating-file-locks-file-access-in-c-sharp
                    fs = new FileStream(desiredPath, FileMode.CreateNew, FileAccess.Write);
                
                }
                // The write runs after the lock is released, so parallel downloads wait on each
                // other only while naming, not while writing.
                fs.Write(response.RawBytes, 0, response.RawBytes.Length);
            }
            finally
            {
                // Releases the handle even when Write throws; fs stays null if naming or the
                // FileStream constructor failed.
                fs?.Dispose();
            }

            return desiredPath;
        }

        public virtual async Task<MdsResponse<string>> HandleDownloadLinkAsync(FileResult fileResult, string folderPath,
            bool createSubDirs, string filenamePostFix = null)
        {
            // A null FileResult, Csin or FileUrl throws before any path work or network call.
            if (fileResult == null)
            {
                throw new ArgumentNullException(nameof(fileResult));
            }

            if (fileResult.Csin == null)
            {
                throw new ArgumentNullException("fileResult.Csin");
            }

            if (fileResult.FileUrl == null)
            {
                throw new ArgumentNullException("fileResult.FileUrl");
            }

            // Example: FileName "model.xlsx", postfix "_old", FolderPath "/acme/q1" with
            // createSubDirs gives folderPath/acme/q1/model_old.xlsx.
            var url = fileResult.FileUrl;
            var fileName = GetFileName(fileResult, url);
            var fileNameWithPostFix = HandleFilenamePostFix(fileName, filenamePostFix);
            var newFolderPath = GetNewFolderPath(fileResult, folderPath, createSubDirs);
            var filePath = GetFullFilePath(newFolderPath, fileNameWithPostFix);
            var downloadResult = await DownloadFileAsync(url, filePath);
            return downloadResult;
        }

        private string GetFileName(FileResult fileResult, string address)
        {
            if (!string.IsNullOrEmpty(fileResult.FileName))
            {
                return fileResult.FileName;
            }

            // Decoding first lets the S3 prefix and date pattern match percent-encoded URLs.
            return GetCleanedFileName(WebUtility.UrlDecode(address));
        }

        private string HandleFilenamePostFix(string fileName, string fileNamePostFix)
        {
            if (!string.IsNullOrEmpty(fileNamePostFix))
            {
                var fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
                // Replace swaps every occurrence of the bare name, so "model.xlsx" with "_v2"
                // becomes "model_v2.xlsx".
                fileName = fileName.Replace(fileNameOnly, fileNameOnly + fileNamePostFix);
            }

            return fileName;
        }

        private string GetNewFolderPath(FileResult fileResult, string folderPath, bool createSubFolders)
        {
            var newFolderPath = folderPath;
            if (createSubFolders)
            {
                // Leading separators are trimmed so Path.Combine does not treat the subfolder as
                // rooted and discard folderPath.
                var subFolder = fileResult.FolderPath
                    .Replace('/', Path.DirectorySeparatorChar)
                    .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                newFolderPath =
                    Path.Combine(folderPath, subFolder);
                // Rejects FolderPath values such as "../x" that resolve above folderPath.
                if (!IsInsideFolder(folderPath, newFolderPath))
                {
                    throw new InvalidOperationException(
                        $"Folder path '{fileResult.FolderPath}' resolves outside of '{folderPath}'.");
                }
                // When createSubFolders is false nothing is created, so folderPath must already
                // exist for GetUnusedFilePath's Directory.GetFiles.
                Directory.CreateDirectory(newFolderPath);
            }

            return newFolderPath;
        }

        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            // Empty paths are treated as the current directory, and trailing separators are
            // trimmed so "out" and "out/" compare equal.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var candidateFull = Path.GetFullPath(string.IsNullOrEmpty(candidate) ? "." : candidate)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Appending the separator stops a sibling such as "out2" from counting as inside
            // "out".
            return string.Equals(candidateFull, baseFull, StringComparison.Ordinal)
                   || candidateFull.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        private string GetCleanedFileName(string originalFileName)
        {
            // Example: prefix + "acme/2021/3/15/model.xlsx?sig=1" becomes "acme//model.xlsx" after
            // these steps, and GetFullFilePath later keeps just "model.xlsx".
            originalFileName = originalFileName.Replace(S3Url, string.Empty);
            originalFileName = DateRegex.IsMatch(originalFileName)
                ? originalFileName.Replace(DateRegex.Match(originalFileName).Value, string.Empty)
                : originalFileName;
            return originalFileName.Contains("?")
                ? originalFileName.Substring(0, originalFileName.IndexOf("?", StringComparison.Ordinal))
                : originalFileName;
        }

        /// <summary>
        /// Must run under fileCreationLock, since it checks one snapshot of the folder and another
        /// thread could take the name afterward.
        /// </summary>
        private string GetUnusedFilePath(string desiredPath)
        {
            var folder = Path.GetDirectoryName(desiredPath);
            var file = Path.GetFileName(desiredPath);
            var allFiles = Directory.GetFiles(folder);
            if (allFiles.Contains(desiredPath))
            {
                var count = 1;
                var filenameWithoutExt = Path.GetFileNameWithoutExtension(file);
                var extension = Path.GetExtension(file);
                // Counts up from 1 until the name is absent from the snapshot, e.g. "model
                // (1).xlsx" taken gives "model (2).xlsx".
                while (allFiles.Contains(desiredPath))
                {
                    var name = string.Format("{0} ({1}){2}", filenameWithoutExt, count, extension);
                    desiredPath = GetFullFilePath(folder, name);
                    count++;
                }
            }

            return desiredPath;
        }

        private string GetFullFilePath(string folderPath, string fileName)
        {
            // GetFileName drops any directory part of fileName, so only folderPath decides where
            // the file lands.
            return Path.Combine(folderPath, Path.GetFileName(fileName));
        }
    }
}
