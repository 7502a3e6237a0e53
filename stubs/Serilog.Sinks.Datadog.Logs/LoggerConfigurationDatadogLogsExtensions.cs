// Stand-in for Serilog.LoggerConfigurationDatadogLogsExtensions of the Serilog.Sinks.Datadog.Logs package, which no
// registry serves here. A plain stand-in for a log service: the sink takes the events and sends nothing.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationDatadogLogsExtensions
    {
        public static LoggerConfiguration DatadogLogs(this LoggerSinkConfiguration loggerConfiguration, string apiKey, string source = null,
            string service = null, string host = null, string[] tags = null)
        {
            return loggerConfiguration.Sink(new DatadogSink());
        }

        private class DatadogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}
