/*
 * Builds an Excel file name from a FileResult by turning each '/' into '-' and appending ".xlsx",
 * so "2020/Q1" gives "2020-Q1.xlsx"; a null name gives null.
 */
using MdsRequests.MdsFiles.Constructs;

namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class FileResultExtensions
    {
        public static string GetSafeExcelFileName(this FileResult fileResult)
        {
            if (fileResult.FileName == null)
                return null;
            return fileResult.FileName.Replace('/', '-') + ".xlsx";
        }
    }
}
