// Stand-in for Segment.Model.Options of the Segment analytics library (Analytics.Net), which no registry serves here.
using System;

namespace Segment.Model
{
    public class Options
    {
        public Context Context { get; private set; }
        public DateTime? Timestamp { get; private set; }

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }

        public Options SetTimestamp(DateTime? timestamp)
        {
            Timestamp = timestamp;
            return this;
        }
    }
}
