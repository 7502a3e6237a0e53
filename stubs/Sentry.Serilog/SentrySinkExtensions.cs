// Stand-in for Serilog.SentrySinkExtensions of the Sentry.Serilog package, which no registry serves here.
// A plain stand-in: the sink takes the options and sends nothing.
using System;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configureOptions)
        {
            var options = new SentrySerilogOptions();
            configureOptions?.Invoke(options);
            return loggerConfiguration.Sink(new SentrySink(), options.MinimumBreadcrumbLevel);
        }

        private class SentrySink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
            }
        }
    }
}
