/*
 * Compile-time constants for Sentry: an enabled flag and the DSN.
 */
namespace ToolkitUtilities.Logging
{
    public class SentryConfig
    {
        public const bool IsEnabled = true;
        public const string Dsn = "YOUR_SENTRY_DSN";
    }
}
