using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalmeVel
{
    using Excel = Microsoft.Office.Interop.Excel;

    static internal class StatusBarHelper
    {
        internal static string ProgressMessage { get; set; }

        /// <summary>
        /// Posts to the UI thread and returns before the status bar changes. Failures on the UI
        /// thread are swallowed there.
        /// </summary>
        internal static void SafeUpdateStatusBar(string msg)
        {
            Globals.ThisAddIn.UIThreadSyncContext.Post(delegate (object unused)
            {
                try
                {
                    Globals.ThisAddIn.Application.StatusBar = msg;
                }
                catch (Exception)
                {
                    // The user is using a tool that makes the application hwnd mismatch
                    // the registered Hwnd.

                    // We don't have a good way of tracking these changes, 
                    // so we just ignore all exceptions related to setting the status bar.
                }
            }, null);
        }

        internal static void SafeClearLanvoraStatus()
        {
            try
            {
                // as string yields null when the status bar value is not text.
                var statusBarText = Globals.ThisAddIn.Application.StatusBar as string;
                // Clears only text containing "Dravovo", as written by the spinner, so other
                // status messages stay.
                if (statusBarText != null && statusBarText.Contains("Dravovo"))
                {
                    SafeUpdateStatusBar(string.Empty);
                }
            }
            catch (Exception)
            {
                // see comment on try/catch in SafeUpdateStatusBar
            }
        }

        internal static async Task RunProgressSpinnerUntilCancellationOrTimeout(string startMessage, CancellationToken cancelToken)
        {
            ProgressMessage = startMessage;
            var frames = new[] { "◰", "◳", "◲", "◱" };
            // Stops on cancellation or after 90,001 frames. At 200 ms each, that is about 5 hours.
            // Frames cycle through the four symbols.
            for (var currFrame = 0; !cancelToken.IsCancellationRequested && currFrame <= 90000; currFrame++)
            {
                SafeUpdateStatusBar($"{frames[currFrame % frames.Length]} Dravovo Updater: {ProgressMessage}");
                await Task.Delay(200);
            }

            // ProgressMessage is static and shared. Changing it mid-run updates the spinner text.
            ProgressMessage = string.Empty;
        }
    }
}
