// Stand-in for Segment.Client of the Segment analytics library (Analytics.Net), which no registry serves here.
// A plain stand-in: calls are accepted and nothing is sent.
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
    public class Client
    {
        public Client(string writeKey)
        {
            WriteKey = writeKey;
        }

        public string WriteKey { get; }

        public void Identify(string userId, IDictionary<string, object> traits)
        {
        }

        public void Track(string userId, string eventName, Options options)
        {
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
        }

        public void Flush()
        {
        }
    }
}
