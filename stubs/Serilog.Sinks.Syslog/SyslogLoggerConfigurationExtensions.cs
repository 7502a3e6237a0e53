// Stand-in for the Syslog sink extension of the Serilog.Sinks.Syslog package, which no registry serves here.
// A plain stand-in for a log service (Papertrail): the sink takes the events and sends nothing.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.Syslog;

namespace Serilog
{
    public static class SyslogLoggerConfigurationExtensions
    {
        public static LoggerConfiguration Syslog(this LoggerSinkConfiguration loggerConfiguration, string host, int port, string appName,
            Facility facility = Facility.Local0, string outputTemplate = null, LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum)
        {
            return loggerConfiguration.Sink(new SyslogSink(), restrictedToMinimumLevel);
        }

        private class SyslogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}
