using System.Threading;
using Serilog.Core;
using Serilog.Events;
using ToolkitUtilities;

namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// This class is used to enrich each Serilog log with the thread id and the session id.
    /// </summary>
    public class LogEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // The session id must be at least 8 characters long, or Substring throws; it is
            // shortened to its first 8 and last 5 characters joined by "...".
            var sessionId = Globals.ToolkitSessionId.ToString();

            // AddPropertyIfAbsent keeps any value the event already has under these names.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadId", Thread.CurrentThread.ManagedThreadId, false));

            // sessionId formatted to better accomodate file logging
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SessionId", sessionId.Substring(0, 8) + "..." + sessionId.Substring(sessionId.Length - 5, 5), false));
        }
    }
}
