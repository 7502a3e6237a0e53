using System.Threading;
using System.Threading.Tasks;

namespace Updater.Utilities
{
    /// <summary>
    /// A threading primitive that is similar to a <see cref="ManualResetEvent"/>, except that you can await on it asynchronously.
    /// </summary>
    public class AsyncManualResetEvent
    {
        // The task/state will start out as non-completed until we set, at which point it will remain completed
        private TaskCompletionSource<bool> tcs;

        /// <summary>
        /// Gets a value indicating whether or not the event has fired.
        /// </summary>
        public bool IsSet => this.tcs != null && this.tcs.Task.IsCompleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncManualResetEvent"/> class.
        /// </summary>
        /// <remarks>
        /// By default it is in the "not fired" state.
        /// </remarks>
        public AsyncManualResetEvent()
            : this(false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncManualResetEvent"/> class.
        /// </summary>
        /// <param name="initialState"><c>true</c> if it should be in the "fired" state, otherwise <c>false</c>.</param>
        public AsyncManualResetEvent(bool initialState)
        {
            // Starts with an uncompleted task; completing it at once gives the fired state.
            tcs = new TaskCompletionSource<bool>();

            if (initialState)
            {
                tcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// Asynchronously waits for the event to finish.
        /// </summary>
        /// <returns>A <see cref="Task" /> that can be awaited on.</returns>
        public Task WaitAsync()
        {
            return tcs.Task;
        }

        /// <summary>
        /// Puts the event in the "fired" state.
        /// </summary>
        public Task Set()
        {
            // Capturing tcs keeps a concurrent Reset from swapping in a fresh source between
            // completing and waiting.
            var localTcs = tcs;
            // Completing on the thread pool keeps awaiters' continuations off the caller's thread;
            // Wait then blocks until the event has fired.
            var setTask = Task.Run(() => localTcs.TrySetResult(true));
            localTcs.Task.Wait();
            return setTask;
        }

        /// <summary>
        /// Puts the event in the "not fired" state.
        /// </summary>
        public void Reset()
        {
            while (true)
            {
                var localTcs = tcs;
                // Only a completed source is replaced, so waiters on an unfired event keep their
                // task; a lost CompareExchange race loops and rechecks.
                if (!localTcs.Task.IsCompleted
                    || Interlocked.CompareExchange(ref tcs, new TaskCompletionSource<bool>(), localTcs) == localTcs)
                    return;
            }
        }
    }
}
