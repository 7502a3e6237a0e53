using System;
using System.IO;

namespace FileManagement
{
	/// <summary>
	/// Utility class for FileName manipulations.
	/// </summary>
	public class FileNameUtils
	{
		/// <summary>
		/// Creates a new file name valid path.
		/// Might increment the file name to "filename (n)"
		/// </summary>
		public static string BuildLegalFilePath(string dir, string filename)
		{
			return BuildLegalFilePath(Path.Combine(dir, filename));
		}

		/// <summary>
		/// Builds a filename guaranteed to be valid
		/// If it already exists, it will continuously try incrementing a number until one is found.
		/// Returns path only, without a save created
		/// </summary>
		public static string BuildLegalFilePath(string path)
		{
			var dir = Path.GetDirectoryName(path);
			var filename = Path.GetFileNameWithoutExtension(path);
			var ext = Path.GetExtension(path);
			var incrementNum = 0;
			// Numbering starts at 0, so if "Book.xlsx" exists, "Book (0).xlsx" is tried next. No
			// file is created, so the path stays free only until something else writes there.
			while (File.Exists(path))
			{
				path = Path.Combine(dir, $"{filename} ({incrementNum}){ext}");
				incrementNum++;
			}

			return path;
		}

		public static string BuildLegalDir(string dirName)
		{
			return $"{dirName}-{Guid.NewGuid().ToString()}";
		}
		public static string BuildPostfixFileName(string fileName, string postFix = "")
		{
			var filename = Path.GetFileNameWithoutExtension(fileName);
			var extension = Path.GetExtension(fileName);

			// The directory is dropped: "C:\d\Book.xlsx" with " - Result" gives "Book -
			// Result.xlsx".
			return $"{filename}{postFix}{extension}";
		}
	}
}
