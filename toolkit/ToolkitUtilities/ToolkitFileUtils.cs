/*
 * Builds output file paths stamped with the current time. RunTimeString is recomputed on every
 * access, so two paths built seconds apart get different stamps.
 */
using System;
using System.IO;
using FileManagement;

namespace ToolkitUtilities
{
    public static class ToolkitFileUtils
    {
        private const string FinishedWorkbookPostfix = " - Result";
        private const string VarianceReportPostfix = " - Variance Report";
        private static string RunTimeString => string.Format(DateTimeFormat, DateTime.Now);
        /// <summary>
        /// hh is the 12-hour clock with no AM/PM marker, so 13:05:09 and 01:05:09 both format as
        /// 01h05m09s.
        /// </summary>
        private const string DateTimeFormat = "{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m{0:ss}s";

        public static string GetResultsWorkbookPath(string customWorkbookPath)
        {
            return FileNameUtils.BuildLegalFilePath(Path.GetDirectoryName(customWorkbookPath), FileNameUtils.BuildPostfixFileName(customWorkbookPath, $" - Result {RunTimeString}"));
        }

        public static string GetVarianceReportPath(string resultFilePath, string customWorkbookName)
        {
            return FileNameUtils.BuildLegalFilePath(Path.GetDirectoryName(resultFilePath), FileNameUtils.BuildPostfixFileName(customWorkbookName, $" - Variance Report {RunTimeString}"));
        }

        public static string GetUpdaterReportPath(string folderPath)
        {
            // Plain concatenation with a backslash. Unlike the other two methods, it does not pass
            // through BuildLegalFilePath.
            return folderPath + @"\Updater Report " + RunTimeString + ".xlsx";
        }
    }
}
