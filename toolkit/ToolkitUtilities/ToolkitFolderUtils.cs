/*
 * Lists .xlsx and .xlsm files in the top folder only, skipping names that contain "~$". The
 * extension test is case-sensitive, so ".XLSX" is skipped.
 */
using System.IO;
using System.Linq;

namespace ToolkitUtilities
{
    public class ToolkitFolderUtils
    {
        public static string[] GetAllExcelFilesPathsInFolder(string folderPath)
        {
            string[] filePathsInFolder = Directory.EnumerateFiles(folderPath, "*.*")
                                                .Where(path => path.EndsWith(".xlsx") && !path.Contains("~$") ||
                                                               path.EndsWith(".xlsm") && !path.Contains("~$")).ToArray();
            return filePathsInFolder;
        }

        public static int GetNumberOfExcelFilesInFolder(string folderPath)
        {
            // Enumerates the folder again on every call.
            return GetAllExcelFilesPathsInFolder(folderPath).Length;
        }
    }
}
