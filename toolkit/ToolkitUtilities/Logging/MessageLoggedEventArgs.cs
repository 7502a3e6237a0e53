using System;

namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// Providers informations about the log message emitted.
    /// </summary>
    public class MessageLoggedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the message logged event args.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="internalOnly"></param>
        public MessageLoggedEventArgs(string message, bool internalOnly)
        {
            this.Message = message;
            // Both values are fixed at construction; InMemorySink always passes false, so its
            // messages are never marked internal.
            this.InternalOnly = internalOnly;
        }

        /// <summary>
        /// The formatted message from the log events.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Demonstrates whether the log is for logging purposes only.
        /// </summary>
        public bool InternalOnly { get; }
    }
}
