/*
 * Shape the YAML is read into and written back from: named condition bodies, row modification
 * maps, and ZNames carried through.
 */
using System.Collections.Generic;

namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public class ModelModificationAndConditionsWrapper
    {
        public object ZNames { get; set; }
        public Dictionary<string, object> Conditions { get; set; }
        public List<Dictionary<object, object>> RowModifications { get; set; }
    }
}
