/*
 * Wraps the Segment analytics client behind static members. Initialize stores the app name,
 * version and namespace, then sets up the shared client with an API token; Identify and Track then
 * send calls for a user through that client. Each call resolves a user id from the profile.
 * Identify sends profile fields as traits, while Track attaches a context carrying the stored app
 * values and, optionally, a timestamp. Dispose flushes queued events before releasing the client,
 * and Initialize is expected to run first because every other member uses the client it creates.
 */
using MdsRequests.Auth.App;
using Segment;
using Segment.Model;
using System;
using System.Collections.Generic;

namespace SegmentAnalytics
{
    public class SegmentWrapper
    {
        static string applicationNamespace;
        /// <summary>
        /// Company name that switches identifier lookup from the uuids to the email address.
        /// </summary>
        const string alphaSenseUserCompanyName = "AlphaSense user";
        public static string ApplicationName { get; set; } = null;
        /// <summary>
        /// Finalizing any instance flushes and disposes the shared static client, since there is no
        /// per-instance state.
        /// </summary>
        ~SegmentWrapper()
        {
            Dispose();
        }

        public static string ApplicationNamespace
        {
            get
            {
                return applicationNamespace;
            }
            set
            {
                // A value must start with the fixed prefix and contain no spaces, so a prefixed
                // value with a space fails the second check; on either failure the stored
                // namespace is left unchanged.
                if (!value.StartsWith("Lanvora."))
                {
                    throw new ArgumentException("Namespaces for segment must begin with \"Lanvora.\"");
                }
                else if (value.Contains(" "))
                {
                    throw new ArgumentException("Namespaces must not contain empty spaces");
                }
                applicationNamespace = value;
            }
        }

        public static void Dispose()
        {
            // Flushing first sends events still queued before the client is released.
            Analytics.Client.Flush();
            Analytics.Dispose();
        }

        public static string ApplicationVersion { get; set; } = null;

        public static void Initialize(string applicationName, string applicationVersion, string applicationNamespace, string segmentApiToken)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
            // Assigned through the property setter, so an invalid namespace throws here after name
            // and version are already set but before Analytics.Initialize runs.
            ApplicationNamespace = applicationNamespace;
            Analytics.Initialize(segmentApiToken);
        }

        public static void Identify(UserProfile userProfile)
        {
            Analytics.Client.Identify(GetUserIdentifier(userProfile), BuildDefaultTraits(userProfile));
        }

        public static void Track(UserProfile userProfile, string eventName)
        {
            Analytics.Client.Track(GetUserIdentifier(userProfile), eventName, BuildOptions());
        }

        public static void Track(UserProfile userProfile, string eventName, Dictionary<string, object> properties, DateTime? timeStamp = null)
        {
            Analytics.Client.Track(GetUserIdentifier(userProfile), eventName, properties, BuildOptions(timeStamp));
        }

        /// <summary>
        /// Uses the given context, or the default app context when it is null; the timestamp is set
        /// only when one is supplied.
        /// </summary>
        private static Options BuildOptions(DateTime? timeStamp = null, Context context = null)
        {
            var options = new Options();
            options.SetContext(context == null ? BuildDefaultContext() : context);
            if (timeStamp != null)
            {
                options.SetTimestamp(timeStamp);
            }
            return options;
        }

        /// <summary>
        /// Resolves the id in priority order: email for profiles whose company name equals the
        /// constant, else UserUuid, else Uuid. Throws ArgumentException for a null profile, for an
        /// empty email in the constant-company case, or when both uuids are null. An empty but
        /// non-null UserUuid is still returned. Example: another company, UserUuid null, Uuid set
        /// returns Uuid.
        /// </summary>
        private static string GetUserIdentifier(UserProfile userProfile)
        {
            if (userProfile == null)
            {
                throw new ArgumentException("Unable to extract user identifier from provided UserProfile");
            }
            else if (userProfile.CompanyName == alphaSenseUserCompanyName)
            {
                if (String.IsNullOrEmpty(userProfile.Email))
                {
                    throw new ArgumentException("Unable to extract user identifier from provided UserProfile");
                }
                else
                {
                    return userProfile.Email;
                }
            }
            else if (userProfile.UserUuid != null)
            {
                return userProfile.UserUuid;
            }
            else if ((userProfile.Uuid != null))
            {
                return userProfile.Uuid;
            }
            throw new ArgumentException("Unable to extract user identifier from provided UserProfile");
        }

        private static Context BuildDefaultContext()
        {
            var context = new Context();
            // Built fresh on each call so it reflects the current static values, which are null
            // until Initialize sets them.
            context.Add("app", new Dictionary<string, object>
            {
                { "name", ApplicationName },
                { "namespace", ApplicationNamespace },
                { "version", ApplicationVersion },
            });
            return context;
        }

        /// <summary>
        /// Null-conditional access gives a null profile traits with every value null, but Identify
        /// evaluates GetUserIdentifier first, so a null profile throws there before this runs.
        /// </summary>
        internal static Traits BuildDefaultTraits(UserProfile userProfile)
        {
            var traits = new Traits();
            traits.Add("firstName", userProfile?.FirstName);
            traits.Add("lastName", userProfile?.LastName);
            traits.Add("email", userProfile?.Email);
            traits.Add("isStaff", userProfile?.IsStaff);
            traits.Add("isSuperuser", userProfile?.IsSuperuser);
            traits.Add("isSynthetic", userProfile?.IsSynthetic);
            traits.Add("username", userProfile?.Username);
            traits.Add("uuid", userProfile?.Uuid);
            traits.Add("company", userProfile?.CompanyName);
            traits.Add("amsUserId", userProfile?.AMSUserId);
            return traits;
        }
    }
}
