/*
 * Copies a workbook into a temp directory managed by a TempFileManager and picks a result path
 * beside the original, stamped with the run time. Disposing this manager disposes the temp
 * manager.
 */
using System;

namespace FileManagement
{
	public class ApplicationFileManager : IDisposable
	{
		protected const string FinishedWorkbookPostfix = " - Result";
		protected const string DateTimeFormat = "{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";
		protected string RunTimeString { get; } = String.Format(DateTimeFormat, DateTime.Now);
		protected TempFileManager TempFileManager { get; } = new TempFileManager();
		public string ModifiedWorkbookTempPath { get; } // Copied to Temp
		public string ResultWorkbookPath { get; private set; }
		public string ResultWorkbookDir { get; }

		public ApplicationFileManager(string modifiedWorkbookPath)
		{
			ResultWorkbookDir = System.IO.Path.GetDirectoryName(modifiedWorkbookPath);
			ModifiedWorkbookTempPath = TempFileManager.CopyFileToTempDir(modifiedWorkbookPath, null);
			// Must follow the assignment of ResultWorkbookDir, because the result path is built
			// from that property.
			CreateResultFileName(modifiedWorkbookPath, ResultWorkbookDir);
		}

		public virtual void CreateResultFileName(string modifiedWorkbookPath, string resultsDir)
		{
			// For example, Book.xlsx becomes "Book - Result <run time>.xlsx"; if that file exists,
			// " (0)", " (1)" and so on are tried before the extension.
			ResultWorkbookPath = FileNameUtils.BuildLegalFilePath(ResultWorkbookDir, FileNameUtils.BuildPostfixFileName(modifiedWorkbookPath, FinishedWorkbookPostfix + " " + RunTimeString));
		}

		public void Dispose()
		{
			TempFileManager?.Dispose();
		}
	}
}
