using System;
using System.Collections.Generic;
using System.IO;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// This is a logging sink with in-memory cache that can be used as an alternate sink to log output in all cases.
    /// </summary>
    public class InMemorySink : ILogEventSink, IDisposable
    {
        private const string DefaultOutputTemplate = "[{Timestamp:u} {Level}] {Message:lj} {NewLine}{Exception}";

        /// <summary>
        /// Holds every emitted event until Dispose clears it.
        /// </summary>
        private readonly List<LogEvent> logEvents = new List<LogEvent>();

        private readonly ITextFormatter textFormatter = new MessageTemplateTextFormatter(DefaultOutputTemplate);

        /// <summary>
        /// Emits an event that streams the log output from memory.
        /// </summary>
        public event EventHandler<MessageLoggedEventArgs> MessageLoggedEvent;

        /// <summary>
        /// Gets a collection of current log events.
        /// </summary>
        public IEnumerable<LogEvent> LogEvents => this.logEvents.AsReadOnly();

        /// <summary>
        /// Gets the log output as string.
        /// </summary>
        public string FormattedLog
        {
            // Formats on every read, so each call reflects all events stored so far.
            get
            {
                using var textWriter = new StringWriter();
                foreach (var logEvent in this.logEvents)
                {
                    textWriter.WriteLine(this.FormatEvent(logEvent));
                }

                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Stores the given log event in memory and emits a notification with the formatted message.
        /// </summary>
        /// <param name="logEvent"></param>
        public void Emit(LogEvent logEvent)
        {
            this.logEvents.Add(logEvent);
            // Events from this sink are always marked with InternalOnly false.
            var eventArgs = new MessageLoggedEventArgs(this.FormatEvent(logEvent), false);
            this.MessageLoggedEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Disposes the resources.
        /// </summary>
        public void Dispose()
        {
            // Only the stored events are cleared; MessageLoggedEvent subscribers stay attached and
            // Emit still works afterwards.
            this.logEvents.Clear();
        }

        private string FormatEvent(LogEvent logEvent)
        {
            StringWriter textWriter = new StringWriter();
            textFormatter.Format(logEvent, textWriter);
            // Every property, including enriched ones such as ThreadId and SessionId, is listed
            // under the message as "  - Key: Value".
            foreach (KeyValuePair<string, LogEventPropertyValue> eventProperty in logEvent.Properties)
            {
                textWriter.WriteLine($"  - {eventProperty.Key}: {eventProperty.Value}");
            }

            return textWriter.ToString();
        }
    }
}
