// Stand-in for Segment.Model.Context of the Segment analytics library (Analytics.Net), which no registry serves here.
using System.Collections.Generic;

namespace Segment.Model
{
    public class Context : Dictionary<string, object>
    {
    }
}
