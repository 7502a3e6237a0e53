/*
 * Downloads the listed model files to a destination path, optionally into subdirectories and
 * overwriting existing files.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MdsRequests.MdsFiles.Constructs;

namespace ResearchUtilities.ModelDownload
{
    public interface IModelDownloader
    {
        Task DownloadFilesAsync(List<FileResult> files, string destinationFilePath, bool createSubDirs, bool overwriteFiles = false);
    }
}
