using System;
using XlInterface;

namespace CommonWpfControls
{
    /// <summary>
    /// Carries the result of inserting periods to the listener; every property is settable and
    /// starts at its default.
    /// </summary>
    public class AddPeriodsButtonPressEventArgs : EventArgs
    {
        /// <summary>
        /// True if the workbook was saved after periods were inserted.
        /// </summary>
        public bool WorkbookWasSaved { get; set; }

        /// <summary>
        /// The workbook for which periods were inserted.
        /// </summary>
        public IWorkbook ActiveWorkbook { get; set; }

        /// <summary>
        /// Filepath for added periods logfile.
        /// </summary>
        public string ResultFilePath { get; set; }
    }
}
