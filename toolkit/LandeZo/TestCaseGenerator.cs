/*
 * Writes a snapshot of the four workbooks held by an UpdaterWorkbookContainer into a fresh,
 * timestamped folder on the user's desktop. Build first creates a folder whose name is unused,
 * then saves a copy of each workbook into it under a name built from the ticker and that
 * workbook's type.
 */
using System;
using System.IO;
using Updater.Constructs.UpdaterWorkbooks;

namespace LandeZo
{
    public static class TestCaseGenerator
    {
        /// <summary>
        /// Uses hh, a 12-hour clock with no AM/PM marker, so runs twelve hours apart can produce
        /// the same base name; GetDirPath resolves any such clash.
        /// </summary>
        private const string DateTimeFormat = @"{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";
        private const string TestFolderSuffix = " Test - ";
        
        public static void Build(string ticker, UpdaterWorkbookContainer container)
        {
            string newDirPath = CreateAndGetTestDirectory(ticker);
            
            SaveWorkbookToNewDir(container.CustomWorkbook, newDirPath, ticker);
            SaveWorkbookToNewDir(container.NewWorkbook, newDirPath, ticker);
            SaveWorkbookToNewDir(container.OriginalWorkbook, newDirPath, ticker);
            SaveWorkbookToNewDir(container.ResultWorkbook, newDirPath, ticker);
        }

        private static string CreateAndGetTestDirectory(string ticker)
        {
            string newDirPath = GetDirPath(TestFolderSuffix, ticker);
            Directory.CreateDirectory(newDirPath);
            return newDirPath;
        }

        private static string GetDirPath(string folderTypeString, string ticker)
        {
            string mydir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + ticker + folderTypeString + string.Format(DateTimeFormat, DateTime.Now);
            string backupDir = mydir;
            int i = 2;
            // The first run uses the bare name; if that folder exists, " (2)", " (3)" and so on
            // are appended until an unused path is found.
            while (Directory.Exists(backupDir))
            {
                backupDir = $"{mydir} ({i})";
                i++;
            }
            return backupDir;
        }
        
        private static void SaveWorkbookToNewDir(UpdaterWorkbook workbook, string newDir, string ticker)
        {
            // The file name comes from the WorkbookType enum name, so two workbooks with the same
            // type would be written to the same path.
            string workbookTypeSuffix = workbook.WorkbookType.ToString();
            string workbookPath = Path.Combine(newDir, BuildNewWorkbookName(workbookTypeSuffix, ticker));

            workbook.Workbook.SaveCopyAs(workbookPath);
        }

        private static string BuildNewWorkbookName(string postFix, string ticker)
        {
            // For example, ticker "ABC" and suffix "X" give "ABC - X.xlsx".
            return ticker + " - " + postFix + ".xlsx";
        }
    }
}
