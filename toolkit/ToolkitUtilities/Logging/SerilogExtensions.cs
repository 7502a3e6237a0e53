using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Core.Enrichers;

namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// Each level helper below follows one pattern: the event's Props become context properties of
    /// a child logger and its EventName becomes the message template.
    /// </summary>
    public static class SerilogExtensions
    {
        /// <summary>
        /// Creates a child logger with contextual properties.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="properties">The properties to attach to this logger when sending to the sink.</param>
        public static ILogger WithProperties(this ILogger logger, Dictionary<string, object> properties)
        {
            // A null map yields a child logger with no extra properties instead of throwing.
            var eventProperties = properties ?? new Dictionary<string, object>();
            // Keys are unique because they come from a dictionary, so no enricher overwrites
            // another from the same call.
            return logger.ForContext(eventProperties
                .Select(kvp => new PropertyEnricher(kvp.Key, kvp.Value))
                .ToArray());
        }

        /// <summary>
        /// Writes verbose level events to the event log using the properties and <see cref="BaseDiagnosticEvent.EventName"/> on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Verbose(this ILogger logger, BaseDiagnosticEvent e)
        {
            // Braces in EventName are parsed as template placeholders; a null event throws
            // NullReferenceException before anything is logged.
            logger.WithProperties(e.Props).Verbose(e.EventName);
        }

        /// <summary>
        /// Writes debug level events to the event log using the properties and <see cref="BaseDiagnosticEvent.EventName"/> on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Debug(this ILogger logger, BaseDiagnosticEvent e)
        {
            logger.WithProperties(e.Props).Debug(e.EventName);
        }

        /// <summary>
        /// Writes information level events to the event log using the properties and event name on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Information(this ILogger logger, BaseDiagnosticEvent e)
        {
            logger.WithProperties(e.Props).Information(e.EventName);
        }

        /// <summary>
        /// Writes warning level events to the event log using the properties and event name on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Warning(this ILogger logger, BaseDiagnosticEvent e)
        {
            logger.WithProperties(e.Props).Warning(e.EventName);
        }

        /// <summary>
        /// Writes error level events to the event log using the properties and event name on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Error(this ILogger logger, BaseDiagnosticEvent e)
        {
            logger.WithProperties(e.Props).Error(e.EventName);
        }

        /// <summary>
        /// Writes fatal level events to the event log using the properties and event name on <see cref="BaseDiagnosticEvent"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="e">The event to log.</param>
        public static void Fatal(this ILogger logger, BaseDiagnosticEvent e)
        {
            logger.WithProperties(e.Props).Fatal(e.EventName);
        }
    }
}
