/*
 * Routes Identify and Track through SegmentWrapper by way of Run. Run initializes the wrapper on
 * first use, sending this assembly's version along with the fixed application constants, and then
 * runs the call.
 */
using System;
using System.Collections.Generic;
using MdsRequests.Auth.App;
using SegmentAnalytics;
using Serilog;

namespace ToolkitUtilities.Segment
{
    /// <summary>
    /// The toolkit's analytics: hands events to the Segment wrapper, set up once for the toolkit.
    /// Analytics never stop the toolkit's work: failures are logged and dropped.
    /// </summary>
    public static class ToolkitSegmentWrapper
    {
        private const string ApplicationName = "Lanvora Toolkit";
        private const string ApplicationNamespace = "Lanvora.Toolkit";
        private const string SegmentApiToken = "LANVORA_TOOLKIT_SEGMENT_WRITE_KEY";

        private static readonly object InitializeLock = new object();
        /// <summary>
        /// Read and written only while holding InitializeLock. It is set only after Initialize
        /// returns, so if initialization throws, the next call tries again.
        /// </summary>
        private static bool initialized;

        public static void Identify(UserProfile userProfile)
        {
            Run(() => SegmentWrapper.Identify(userProfile));
        }

        public static void Track(UserProfile userProfile, string eventName, Dictionary<string, object> properties)
        {
            Run(() => SegmentWrapper.Track(userProfile, eventName, properties));
        }

        private static void Run(Action action)
        {
            try
            {
                // The lock makes concurrent first calls initialize only once, while the action
                // itself runs outside the lock.
                lock (InitializeLock)
                {
                    if (!initialized)
                    {
                        SegmentWrapper.Initialize(ApplicationName, typeof(ToolkitSegmentWrapper).Assembly.GetName().Version.ToString(), ApplicationNamespace, SegmentApiToken);
                        initialized = true;
                    }
                }

                // Initialization failures and call failures both go to the same catch block.
                action();
            }
            catch (Exception e)
            {
                Log.Warning(e, "Segment analytics call failed");
            }
        }
    }
}
