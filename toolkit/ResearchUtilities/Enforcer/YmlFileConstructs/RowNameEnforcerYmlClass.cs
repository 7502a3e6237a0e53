/*
 * YAML-bound top level of an enforcement file: a version, a description and the list of section
 * rules.
 */
using System.Collections.Generic;

namespace ResearchUtilities.Enforcer.YmlFileConstructs
{
    public class RowNameEnforcerYmlClass
    {
        public System.Version Version { get; set; }

        public string Description { get; set; }

        public List<RowNameEnforcementYmlClass> RowNameEnforcements { get; set; }
    }
}
