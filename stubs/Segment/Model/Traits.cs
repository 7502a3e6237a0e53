// Stand-in for Segment.Model.Traits of the Segment analytics library (Analytics.Net), which no registry serves here.
using System.Collections.Generic;

namespace Segment.Model
{
    public class Traits : Dictionary<string, object>
    {
    }
}
