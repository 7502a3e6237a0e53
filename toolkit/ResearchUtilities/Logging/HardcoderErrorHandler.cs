/*
 * Prefixes each message with the tool name in brackets and sends it to the given Serilog logger at
 * Error, Warning or Information level.
 */
using ResearchUtilities.Enums;
using Serilog;
using System;

namespace ResearchUtilities.Logging
{
    public class HardcoderErrorHandler : IErrorHandler
    {
        private DataMappingToolEnum toolName;

        public HardcoderErrorHandler(DataMappingToolEnum toolEnum)
        {
            toolName = toolEnum;
        }

        /// <summary>
        /// Puts the exception's message and stack trace into the text itself rather than attaching
        /// the exception to the event, and adds the company name on a new line only when it is not
        /// null.
        /// </summary>
        public void LogException(ILogger logger, Exception ex, string companyName = null)
        {
            string error = $"[{toolName}] ex message: {ex.Message} " +
                $"{Environment.NewLine}stack trace: {ex.StackTrace}.";
            if (companyName != null)
            {
                error += $"{Environment.NewLine} Company name: {companyName}";
            }
            logger.Error(error);
        }

        /// <summary>
        /// Unlike LogException, attaches the exception object to the Error event and adds only the
        /// bracketed tool name and a trailing period.
        /// </summary>
        public void LogExceptionAsError(ILogger logger, Exception ex, string message)
        {
            string error = $"[{toolName}] {message}.";
            logger.Error(ex, error);
        }

        public void LogException(ILogger logger, string message, string companyName = null)
        {
            string error = $"[{toolName}] {message}.";
            if (companyName != null)
            {
                error += $"{Environment.NewLine} Company name: {companyName}";
            }
            logger.Error(error);
        }

        /// <summary>
        /// Logged at Error level like exceptions, but with no trailing period and no company name.
        /// </summary>
        public void LogAbnormality(ILogger logger, string message)
        {
            string error = $"[{toolName}] {message}";
            logger.Error(error);
        }

        public void LogWarning(ILogger logger, string message)
        {
            string warning = $"[{toolName}] {message}";
            logger.Warning(warning);
        }

        public void LogInfo(ILogger logger, string message)
        {
            string info = $"[{toolName}] {message}";
            logger.Information(info);
        }
    }
}
