using System;
using System.Threading.Tasks;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Utilities
{
    /// <summary>
    /// Lets a debugger see the result workbook and the resolutions between the steps of an update,
    /// and hold the update at the next step until it is told to continue.
    /// </summary>
    public class UpdateDebugMediator
    {
        /// <summary>
        /// Starts set, so updates run through every step until Break is called.
        /// </summary>
        private readonly AsyncManualResetEvent continueEvent = new AsyncManualResetEvent(true);

        public event EventHandler SnapshotProvided;

        public ResultUpdaterWorkbook ResultWorkbook { get; private set; }

        public Resolutions Resolutions { get; private set; }

        /// <summary>
        /// Called by the update between its steps: records the snapshot and waits while a break is asked.
        /// </summary>
        public void ProvideSnapshotAndBlockIfAsked(ResultUpdaterWorkbook resultWorkbook, Resolutions resolutions)
        {
            ResultWorkbook = resultWorkbook;
            Resolutions = resolutions;
            // Handlers run before the wait, so they see the snapshot even when the update is then
            // held.
            SnapshotProvided?.Invoke(this, EventArgs.Empty);
            // Blocks the update's own thread synchronously until Continue.
            continueEvent.WaitAsync().Wait();
        }

        /// <summary>
        /// Holds the update at its next step.
        /// </summary>
        public void Break()
        {
            continueEvent.Reset();
        }

        /// <summary>
        /// Lets a held update go on.
        /// </summary>
        public Task Continue()
        {
            return continueEvent.Set();
        }
    }
}
