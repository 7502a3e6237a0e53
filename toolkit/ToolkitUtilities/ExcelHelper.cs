/*
 * Makes an Aspose copy of an open workbook in a temporary directory, retrying exactly once on
 * failure. The first failure is logged along with whether the temporary directory exists. A second
 * failure is logged and surfaced as a BaseToolkitException carrying a restart message, so callers
 * never see the underlying exception type.
 */
using FileManagement;
using Serilog;
using System;
using System.IO;
using ToolkitUtilities.Exceptions;
using XlInterface;

namespace ToolkitUtilities
{
    using ILogger = Serilog.ILogger;

    public static class ExcelHelper
    {
        public static Aspose.Workbook CreateAsposeBackgroundCopy(this IWorkbook interopWorkbook,
                                                                 ILogger logger,
                                                                 string backgroundCopyWorkbookName = null,
                                                                 TempFileManager tempFileManager = null)
        {
            // Without a caller-supplied manager, a new one is created for this call alone.
            var tempFileManagerToUse = tempFileManager ?? new TempFileManager();
            try
            {
                try
                {
                    return tempFileManagerToUse.CopyWorkbookToInstanceTempDir(interopWorkbook, backgroundCopyWorkbookName ?? "temp background copy");
                }
                catch (Exception ex)
                {
                    bool hanpath = Directory.Exists(tempFileManagerToUse.InstanceTempDir);
                    logger.Error(ex, $"Could not create a temporary instance of file in {tempFileManagerToUse.InstanceTempDir}. Path {(hanpath ? "exists!" : "is Missing!")}");

                    // The retry uses the same manager and name; anything it throws reaches the
                    // outer handler.
                    return tempFileManagerToUse.CopyWorkbookToInstanceTempDir(interopWorkbook, backgroundCopyWorkbookName ?? "temp background copy");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Creating temporary instance of file for Data Bridge failed after one retry.");
                throw new BaseToolkitException("There is an internal error! Please restart Excel and try again.");
            }
        }
    }
}
