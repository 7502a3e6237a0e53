/*
 * Initializes the Sentry SDK with the configured DSN, environment and release, and attaches the
 * user's id, name and email to each outgoing event.
 */
using System;
using MdsRequests.Auth.App;
using Sentry;

namespace ToolkitUtilities.Logging
{
    public class SentrySdkManager
    {
        public static void InitializeSentrySdk(string release, UserProfile userProfile, string environment)
        {
            SentrySdk.Init(o =>
            {
                o.Dsn = SentryConfig.Dsn;
                o.Environment = environment;
                o.Release = release;
                o.SetBeforeSend(ev =>
                {
                    // The profile is captured when Init runs; with a null profile, events go out
                    // with whatever user they already carry.
                    if (userProfile != null)
                    {
                        ev.User = new SentryUser
                        {
                            Id = userProfile.UserUuid,
                            Username = userProfile.Username,
                            Email = userProfile.Email,
                        };
                    }
                    return ev;
                });
            });
        }
    }
}
