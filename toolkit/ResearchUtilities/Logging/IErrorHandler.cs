/*
 * Logging through a supplied Serilog logger: exceptions or messages, optionally tagged with a
 * company name, plus errors, abnormalities, warnings and info.
 */
using System;
using Serilog;

namespace ResearchUtilities.Logging
{
    public interface IErrorHandler
    {
        void LogException(ILogger logger, Exception ex, string companyName = null);

        void LogExceptionAsError(ILogger logger, Exception ex, string message);

        void LogException(ILogger logger, string message, string companyName = null);

        void LogAbnormality(ILogger logger, string message);

        void LogWarning(ILogger logger, string message);

        void LogInfo(ILogger logger, string message);
    }
}
