using System;
using System.IO;
using Serilog;
using XlInterface;

namespace FileManagement
{
	/// <summary>
	/// Owns a temporary folder for one run (InstanceTempDir); copies files into it and deletes it when disposed.
	/// </summary>
	public class TempFileManager : IDisposable
	{
		private static readonly ILogger Logger = Log.ForContext<TempFileManager>();

		public string InstanceTempDir { get; }

		public TempFileManager()
		{
			InstanceTempDir = Path.Combine(Path.GetTempPath(), "lanvora", FileNameUtils.BuildLegalDir("Instance"));
			Directory.CreateDirectory(InstanceTempDir);
		}

		/// <summary>
		/// Copies a file into InstanceTempDir, under newFileName (with the source's extension) or its own name when null.
		/// </summary>
		public string CopyFileToTempDir(string sourcePath, string newFileName)
		{
			// A new name takes the source's extension, e.g. source "model.xlsm" with "Backup"
			// gives "Backup.xlsm".
			var fileName = newFileName == null ? Path.GetFileName(sourcePath) : newFileName + Path.GetExtension(sourcePath);
			var tempPath = FileNameUtils.BuildLegalFilePath(InstanceTempDir, fileName);
			// File.Copy without overwrite throws if the target file already exists.
			File.Copy(sourcePath, tempPath);
			return tempPath;
		}

		/// <summary>
		/// Saves a copy of the workbook into InstanceTempDir under the given name (with the workbook's extension) and opens the copy with Aspose.
		/// </summary>
		public Aspose.Workbook CopyWorkbookToInstanceTempDir(IWorkbook workbook, string newFileName)
		{
			var extension = Path.GetExtension(workbook.FullName);
			// A workbook whose FullName has no extension is saved as .xlsx.
			var tempPath = FileNameUtils.BuildLegalFilePath(InstanceTempDir, newFileName + (string.IsNullOrEmpty(extension) ? ".xlsx" : extension));
			workbook.SaveCopyAs(tempPath);
			return new Aspose.Workbook(tempPath);
		}

		public void Dispose()
		{
			// Deletion failures, such as a file still open, are logged rather than thrown, so
			// Dispose does not throw from here.
			try
			{
				if (Directory.Exists(InstanceTempDir))
				{
					Directory.Delete(InstanceTempDir, true);
				}
			}
			catch (Exception e)
			{
				Logger.Warning(e, "Could not delete the temporary folder {Dir}", InstanceTempDir);
			}
		}
	}
}
