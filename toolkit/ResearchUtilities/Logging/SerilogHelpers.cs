/*
 * Static factories for Serilog loggers: console only, rolling file, no sinks, Datadog, and a
 * default that combines console, file and Sentry, with optional Papertrail syslog. File output
 * defaults to one log path under the user's local application data folder. With Papertrail on,
 * each syslog line carries the version and the user email read from the stored JWT.
 */
using MdsRequests.Auth.App;
using Sentry;
using Serilog;
using Serilog.Core;
using System;
using System.IO;

namespace ResearchUtilities.Logging
{
    public class SerilogHelpers
    {
        /// <summary>
        /// Resolved once per process; with a Day rolling interval the file sink inserts a date
        /// stamp into this name, so each day gets its own file.
        /// </summary>
        private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanvora", "ReasLogs", "reasLog.txt");

        public static ILogger CreateConsoleLogger()
        {
            return new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }

        public static ILogger CreateFileLogger(string filePath = null)
        {
            // A null path falls back to LogFile, so this logger and CreateDefaultLogger share
            // files unless a path is given.
            filePath ??= LogFile;
            // Math.Pow(2, 30) caps each file at 1,073,741,824 bytes (1 GiB), and only the 31
            // newest daily files are kept.
            return new LoggerConfiguration()
                .WriteTo.File(filePath,
                    fileSizeLimitBytes: Convert.ToInt64(Math.Pow(2, 30)),
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }

        public static ILogger CreateSilentLogger()
        {
            // No sink is configured, so events written to this logger go nowhere.
            return new LoggerConfiguration()
                .CreateLogger();
        }

        /// <summary>
        /// Returns the concrete Logger, which callers can dispose to flush pending Datadog events;
        /// source and service are passed in that order.
        /// </summary>
        public static Serilog.Core.Logger CreateDataDogLogger(string apikey, string service = null, string source = null, string[] tags = null)
        {
            var logger = new LoggerConfiguration()
                        .WriteTo
                        .DatadogLogs(apikey, source, service, tags: tags)
                        .CreateLogger();
            return logger;
        }

        public static ILogger CreateDefaultLogger(bool logToPapertrail, string papertrailLogsBaseUrl, int papertrailLogsPort, string version) 
        {
            // The overrides raise the minimum level for the BitMiracle source to Error and for
            // that one scheduler class to Fatal, hiding their lower events from every sink.
            var loggerConfiguration = new LoggerConfiguration()
                .MinimumLevel.Override("BitMiracle", Serilog.Events.LogEventLevel.Error)
                .MinimumLevel.Override("Unleash.Scheduling.SystemTimerScheduledTaskManager", Serilog.Events.LogEventLevel.Fatal)
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(LogFile, 
                    fileSizeLimitBytes: Convert.ToInt64(Math.Pow(2, 30)), 
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31, 
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.Sentry(o =>
                {
                    // Warning and above become Sentry events; lower messages that reach this sink
                    // are kept as breadcrumbs, up to 100, and matching exceptions are dropped by
                    // the filter.
                    o.MaxBreadcrumbs = 100;
                    o.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                    o.AddExceptionFilter(new ReasSentryExceptionFilter());
                });

            // The syslog sink is added to the same configuration and must come before CreateLogger
            // to take effect.
            if (logToPapertrail)
            {
                var userEmail = GetUserEmailFromJwt();
                // Doubled braces survive interpolation as Serilog placeholders, so for version 1.2
                // with no JWT the template begins "[v1.2] [{Level:u3}] [n/a]".
                var custom_logger_format = $"[v{version}] [{{Level:u3}}] [{userEmail}] {{Message:lj}}{{NewLine}}{{Exception}}";
                loggerConfiguration.WriteTo.Syslog(
                    papertrailLogsBaseUrl, 
                    papertrailLogsPort, 
                    "research-assistant", 
                    Serilog.Sinks.Syslog.Facility.User, 
                    outputTemplate: custom_logger_format, 
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information);
            }

            return loggerConfiguration.CreateLogger();
        }

        /// <summary>
        /// Returns "n/a" when no JWT is stored or it yields no email, so the template never gets an
        /// empty email slot.
        /// </summary>
        private static string GetUserEmailFromJwt()
        {
            var defaultResponse = "n/a";

            var jwt = Jwt.Get();
            if (string.IsNullOrEmpty(jwt))
            {
                return defaultResponse;
            }

            var userEmail = Jwt.GetUserEmailFromJwt(jwt);
            if (!string.IsNullOrEmpty(userEmail))
            {
                return userEmail;
            }

            return defaultResponse;
        }
    }
}
