/*
 * YAML-bound shape of a section rule: the header name, the column A texts that identify the header
 * row, its sub-row rules, and a nullable model-check flag that is null when the YAML omits it.
 */
using System.Collections.Generic;

namespace ResearchUtilities.Enforcer.YmlFileConstructs
{
    public class RowNameEnforcementYmlClass
    {
        public string HeaderName { get; set; }
        
        public HashSet<string> ExpectedHeaderColAs { get; set; }

        public List<NonHeaderEnforcementYmlClass> NonHeaderEnforcements { get; set; }

        public bool? IsRequiredModelCheck { get; set; }
    }
}
