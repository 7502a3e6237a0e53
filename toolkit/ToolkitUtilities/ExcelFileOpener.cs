/*
 * Opens a saved workbook in a new Excel window through the shell, logging the outcome and turning
 * any failure into a warning instead of an exception.
 */
using Serilog;
using System;
using System.Diagnostics;

namespace ToolkitUtilities
{
    public class ExcelFileOpener
    {
        public static void OpenFile(string filePath, ILogger logger)
        {
            try
            {
                logger.Information($"Opening file from file path: {filePath}");

                using (var currentProcess = new Process())
                {
                    currentProcess.StartInfo.UseShellExecute = true;
                    currentProcess.StartInfo.FileName = "excel";
                    // The path is wrapped in quotes so that spaces in it don't split it into
                    // several arguments. Disposing the Process object afterwards only releases the
                    // handle and leaves Excel running.
                    currentProcess.StartInfo.Arguments = $@"""{filePath}""";
                    currentProcess.Start();
                }
                logger.Information("File opened successfully.");
            }
            catch (Exception e)
            {
                logger.Warning(e, $"Failed to open the file. File Path: {filePath}");
            }
        }
    }
}
