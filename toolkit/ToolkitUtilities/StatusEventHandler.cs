/*
 * Relays status text to subscribers of a single event and defines the fixed status messages that
 * are passed through it. Both Send overloads end up raising UpdateStatusEvent with this instance
 * as the sender.
 */
using System;

namespace ToolkitUtilities
{
    public class StatusEventHandler
    {
        public event EventHandler<string> UpdateStatusEvent;
        
        public void Send(string statusMessage)
        {
            // The null-conditional call makes Send a no-op when nothing has subscribed.
            UpdateStatusEvent?.Invoke(this, statusMessage);
        }

        public void Send(string statusMessage, int progress)
        {
            Send(statusMessage);
        }

        /// <summary>
        /// Subscribers receive these strings unchanged, so a handler that compares message text
        /// depends on their exact wording.
        /// </summary>
        public const string DownloadingNewAndOriginalWorkbooks = "Downloading New and Original Workbooks";
        public const string LoadingNewAndOriginalWorkbooks     = "Loading New and Original Workbooks";
        public const string ComparingWorkbooks                 = "Comparing Workbooks";
        public const string AddingForecastAnnuals              = "Adding Forecast Annuals";
        public const string AddingCustomRows                   = "Adding Custom Rows";
        public const string AddingCustomSheets                 = "Adding Custom Sheets";
        public const string UpdatingHistoricalSection          = "Updating Historical Section";
        public const string UpdatingForecastSection            = "Updating Forecast Section";
        public const string UpdatingCustomAddedSheets          = "Updating Custom Added Sheets";
        public const string SettingModelResolutions            = "Setting Model Resolutions";
        public const string FormattingResultWorkbook           = "Formatting Result Workbook";
        public const string GeneratingVarianceReport           = "Generating Variance Report";
        public const string AddingVbaModules                   = "Adding Vba Modules";
        public const string AddingScratchworkSection           = "Adding Scratchwork Section";

    }
}
