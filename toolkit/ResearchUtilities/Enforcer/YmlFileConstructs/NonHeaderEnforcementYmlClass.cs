/*
 * YAML-bound shape of a sub-row rule: its row name and the column A texts that identify its row.
 */
using System.Collections.Generic;

namespace ResearchUtilities.Enforcer.YmlFileConstructs
{
    public class NonHeaderEnforcementYmlClass
    {
        public string NonHeaderName { get; set; }

        public HashSet<string> ExpectedNonHeaderColAs { get; set; }
    }
}
