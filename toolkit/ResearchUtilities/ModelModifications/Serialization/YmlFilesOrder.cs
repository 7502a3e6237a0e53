/*
 * Plain data holder: an ordered list of strings and a continue-on-error flag, with no logic.
 */
using System.Collections.Generic;

namespace ResearchUtilities.ModelModifications.Serialization
{
    public class YmlFilesOrder
    {
        public List<string> Order { get; set; }
        public bool ContinueOnError { get; set; }
    }
}
