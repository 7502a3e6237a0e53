using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ToolkitUtilities;
using ToolkitUtilities.Helpers;

namespace LandeZo
{
    public static class FileNameTooLongWarning
    {
        /// number of characters in a DateTime Format {0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m
        private const string DateTimeFormat = "{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";

        /// <summary>
        /// Windows API: Max name of a file = 260
        /// DateTime format: is 16 characters          
        /// .xlsx is 5 characters
        /// 
        /// Any file name above 207 will give a previous save error
        /// 
        /// Exception: "This data file might be corrupted...XLLanvoraUpdater_Static_Error.log " (This is the file that fails to update in the zip file)
        /// </summary>
        private const int WorkbookNameLimitLength = 207;

        /// <summary>
        /// The path is replaced by the name chosen in the dialog. Answering No or closing the
        /// dialog cancels the token source instead.
        /// </summary>
        public static void WarnFileNameTooLong(ref string activeWorkbookPath,
                                               CancellationTokenSource cancellationTokenSource,
                                               string message)
        {
            SaveFileDialog FD = new SaveFileDialog();

            // Paths within the limit return here without any prompt.
            if (!FileNameTooLong(activeWorkbookPath.Length))
                return;

            var result = MessageBox.Show("Error code: 2.3.0 (Filename is too Long)" +
                                         Environment.NewLine + " " + Environment.NewLine + message + " ",
                                         "Lanvora Toolkit",
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                FD.Title = "Please choose a new file name.";
                FD.FileName = Path.GetFileName(activeWorkbookPath);
                FD.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
                if (FD.ShowDialog() == DialogResult.OK)
                    activeWorkbookPath = FD.FileName;
                else
                    cancellationTokenSource.Cancel();
            }
            else
            {
                cancellationTokenSource.Cancel();
            }
        }


        public static bool FileNameTooLong(int workbookFileNameSize)
        {
            // Adds the length of the format string itself, 37 characters: a 170-character path
            // gives 207 and passes, while 171 gives 208 and is too long.
            if (workbookFileNameSize + DateTimeFormat.Length <= WorkbookNameLimitLength)
                return false;

            return true;
        }
    }
}
