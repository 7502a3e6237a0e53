using System;
using System.Threading;
using Serilog;

namespace RalmeVel
{
    public partial class ThisAddIn
    {
        /// <summary>The synchronization context of Excel's UI thread, for dialogs opened from other threads.</summary>
        internal SynchronizationContext UIThreadSyncContext { get; private set; }

        /// <summary>The connection to the Dravovo Formulas add-in; the ribbon creates it once it has signed the user in.</summary>
        internal WebSocketConnectionManager webSocketConnectionManager;

        /// <summary>The add-in's own update; the ribbon creates it with its logger.</summary>
        internal VstoUpdateManager vstoUpdateManager;

        /// <summary>
        /// The synchronization context is read after the helper call. UIThreadSyncContext therefore
        /// holds whatever that call set up. The folder pickers use it to show dialogs from worker
        /// threads.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            ThreadHelper.SetUpAsyncAwaitForVSTO();
            UIThreadSyncContext = SynchronizationContext.Current;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // The connection may never have been created if the ribbon never loaded. The logs are
            // flushed last so anything written while stopping is kept.
            webSocketConnectionManager?.StopListener();
            Log.CloseAndFlush();
        }

        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }
    }
}
