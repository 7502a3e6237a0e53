// Stand-in for Segment.Analytics of the Segment analytics library (Analytics.Net), which no registry serves here.
// A plain stand-in: it keeps the client in memory and sends nothing.
namespace Segment
{
    public static class Analytics
    {
        public static Client Client { get; private set; }

        public static void Initialize(string writeKey)
        {
            Client = new Client(writeKey);
        }

        public static void Dispose()
        {
            Client = null;
        }
    }
}
