namespace ToolkitUtilities
{
    using System;
    using System.IO;
    using FileManagement;

    /// <summary>
    /// This class defines the behavior for the file manager in excel toolkit usually operate with.
    /// Updater and Unlocker(). combiner do not inherit it because they have their own behavior(i.e. no ResultWorkbook, deal withy multiple workbooks...)
    /// </summary>
    public class ToolkitFileManager : IDisposable
    {
        /// <summary>
        /// Holds the temp copy of the custom workbook. Dispose passes on to this manager.
        /// </summary>
        protected TempFileManager TempFileManager { get; } = new TempFileManager();
        public string CustomWorkbookTempPath { get; }
        public string ResultWorkbookPath { get; protected set; }
        public string ResultWorkbookDir { get; }
        protected const string FinishedWorkbookPostfix = " - Result";
        /// <summary>
        /// Set once per instance, so every name built by this instance carries the same minute
        /// stamp.
        /// </summary>
        public string RunTimeString { get; } = string.Format(DateTimeFormat, DateTime.Now);
        protected const string DateTimeFormat = "{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";

        /// <summary>
        /// The input workbook is copied to a temp folder. The result name comes from
        /// resultWorkbookPath when given, else from customWorkbookPath. It is always placed in the
        /// custom workbook's folder.
        /// </summary>
        public ToolkitFileManager(string customWorkbookPath, string resultWorkbookPath = null)
        {
            ResultWorkbookDir = Path.GetDirectoryName(customWorkbookPath);
            CustomWorkbookTempPath = TempFileManager.CopyFileToTempDir(customWorkbookPath, null);
            if (resultWorkbookPath != null)
            {
                CreateResultFileName(resultWorkbookPath, ResultWorkbookDir);
                return;
            }

            CreateResultFileName(customWorkbookPath, ResultWorkbookDir);
        }

        /// <summary>
        /// Standard method for building result file names.
        /// </summary>
        /// <param name="resultWorkbookPath">The fully qualified of the resulting workbook from this instance of the ExcelToolkit.</param>
        /// <param name="resultsDir">A directory for the resulting workbook to be saved to.</param>
        public virtual void CreateResultFileName(string resultWorkbookPath, string resultsDir)
        {
            // Appends " - Result" and the run time to the file name, then makes it a legal path in
            // ResultWorkbookDir.
            ResultWorkbookPath = FileNameUtils.BuildLegalFilePath(ResultWorkbookDir, FileNameUtils.BuildPostfixFileName(resultWorkbookPath, $" - Result {RunTimeString}"));
        }

        public void Dispose()
        {
            TempFileManager?.Dispose();
        }
    }
}
