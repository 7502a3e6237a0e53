using System;
using System.Diagnostics.CodeAnalysis;
using Serilog.Core;
using Serilog.Events;

namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// This sink allows us to publish the log events in Serilog. We call this 'EventSink' since
    /// 'MessageLoggedEvent' is an event handler and sounds more intuitive than a 'Sink', which,
    /// per se, simply 'stores' the events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EventSink : ILogEventSink
    {
        public event EventHandler<LogEvent> MessageLoggedEvent;

        public void Emit(LogEvent logEvent)
        {
            // With no subscribers the event is dropped; handlers run synchronously on the thread
            // that emits the log event.
            this.MessageLoggedEvent?.Invoke(this, logEvent);
        }
    }
}
