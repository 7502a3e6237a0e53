using System;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace ToolkitUtilities.Logging
{
    public class SerilogHelpers
    {
        /// <summary>
        /// This method is the default Serilog logger for the Toolkit that includes some standard
        /// enrichment and sinks.
        /// </summary>
        public static ILogger CreateDefaultLogger(
            string logFilePath = null,
            ILogEventSink logEventSink = null,
            LoggingLevelSwitch loggingLevelSwitch = null,
            bool enableVerboseLogging = false)
        {
            var globalLoggingConfiguration = new LoggerConfiguration();
            if (logFilePath != null)
            {
                // Enrichers apply to every sink of this logger, so ThreadId and SessionId reach
                // the custom sink and Sentry only when a file path is given.
                globalLoggingConfiguration.Enrich.With(new LogEnricher());

                // Rolls to a new file each day, limits each file to 1 GiB (1024 * 1024 * 1024
                // bytes) and keeps the 31 newest files.
                globalLoggingConfiguration.WriteTo.File(
                    logFilePath,
                    rollingInterval: RollingInterval.Day,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] " +
                    "TID({ThreadId}) SID({SessionId}) " +
                    "{Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024L,
                    retainedFileCountLimit: 31 // Keep last 31 days of logs
                );
            }

            if (logEventSink != null)
            {
                globalLoggingConfiguration.WriteTo.Sink(logEventSink);
            }

            if (loggingLevelSwitch != null)
            {
                globalLoggingConfiguration.MinimumLevel.ControlledBy(loggingLevelSwitch);
            }

            // Set after the switch, so it takes precedence when both are given; with neither,
            // Serilog's default minimum of Information applies.
            if (enableVerboseLogging)
            {
                globalLoggingConfiguration.MinimumLevel.Verbose();
            }

            // Sentry is always attached; its levels filter only what the logger minimum already
            // lets through, so Debug breadcrumbs need Debug or lower enabled.
            globalLoggingConfiguration.WriteTo.Sentry(o =>
            {
                // Debug and above will be captured as breadcrumbs
                o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                // Error and above will be sent as events
                o.MinimumEventLevel = Serilog.Events.LogEventLevel.Error;
                // At most the 100 most recent breadcrumbs are kept to go with a sent event.
                o.MaxBreadcrumbs = 100;
            });

            return globalLoggingConfiguration.CreateLogger();
        }

        /// <summary>
        /// Similar to the default logger, but logs out to the console.
        /// </summary>
        public static ILogger CreateConsoleLogger()
        {
            // Fixed at Debug, with no file, custom sink or Sentry, unlike the default logger.
            return new Serilog.LoggerConfiguration()
                .Enrich.With(new LogEnricher())
                .MinimumLevel.Debug()
                .WriteTo.Console(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] " +
                                                 "TID({ThreadId}) SID({SessionId}) " +
                                                 "{Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }

        /// <summary>
        /// Creates a Serilog logger without any sinks, which discards everything.
        /// </summary>
        public static ILogger CreateSilentLogger() => new Serilog.LoggerConfiguration().CreateLogger();
    }
}
