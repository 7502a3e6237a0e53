using System.Threading;
using System.Windows.Forms;

namespace RalmeVel
{
    /// <summary>
    /// Sets up the async await context.
    /// </summary>

    public static class ThreadHelper
    {
        // to use async/await, we must setup an async synchronization context or we will deadlock
        // see https://stackoverflow.com/a/34373841
        public static void SetUpAsyncAwaitForVSTO()
        {
            // Installs a context only when none exists, so an existing UI context is never
            // replaced. New threads start with none.
            if (SynchronizationContext.Current == null)
            {
                var syncContext = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(syncContext);
            }
        }
    }
}
