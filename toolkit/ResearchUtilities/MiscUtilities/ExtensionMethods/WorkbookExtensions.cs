/*
 * Saves a timestamped copy of a workbook, to the desktop by default or to a given folder.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    using System;
    using Aspose;
    using QuavaNix.NamesManagement;
    using Enums;
    using XlInterface;

    public static class WorkbookExtensions
    {
        #region Public Methods

        public static void SaveSnapshot(this IWorkbook workbook)
        {
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            workbook.SaveSnapshot(desktopFolder);
        }

        public static void SaveSnapshot(this IWorkbook workbook, string destinationFolder)
        {
            var file = System.IO.Path.GetFileNameWithoutExtension(workbook.Name);
            // For example, Model.xlsx gives Model SNAPSHOT, then a 24-hour timestamp with dots
            // between time parts and milliseconds, ending in .xlsx.
            var newFileName = $"{file} SNAPSHOT {DateTime.Now:yyyy-MM-dd HH.mm.ss.fff}.xlsx";
            // A null destination folder also falls back to the desktop.
            var newFilePath = System.IO.Path.Combine(destinationFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop), newFileName.Trim());
            if (workbook is Workbook)
            {
                // For the concrete Workbook type, a clone is saved, so the copy is written from a
                // separate object. Other implementations call SaveCopyAs directly.
                var snapshotWorkbook = (IWorkbook)((ICloneable)workbook).Clone();
                snapshotWorkbook.SaveCopyAs(newFilePath);
            }
            else
            {
                workbook.SaveCopyAs(newFilePath);
            }

        }

        #endregion Public Methods
    }
}
