/*
 * Tells Sentry which exceptions to drop: returning true discards IOExceptions about a file held by
 * another process and every OutOfMemoryException. A null message yields false, so that IOException
 * is reported.
 */
using Sentry.Extensibility;
using System;
using System.IO;

namespace ResearchUtilities.Logging
{
    public class ReasSentryExceptionFilter : IExceptionFilter
    {
        public bool Filter(Exception exception)
        {
            if (exception is IOException ioException)
            {
                return ioException.Message?
                    .Contains("because it is being used by another process.") ?? false;
            }

            if (exception is OutOfMemoryException)
            {
                return true;
            }

            return false;
        }
    }
}
