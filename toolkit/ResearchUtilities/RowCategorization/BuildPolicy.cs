/*
 * Holds a build type together with a list of given row strings.
 */
using System.Collections.Generic;

namespace ResearchUtilities.RowCategorization
{
    public class BuildPolicy
    {
        public BuildType Type { get; set; }
        public List<string> GivenRows { get; set; }
    }
}
