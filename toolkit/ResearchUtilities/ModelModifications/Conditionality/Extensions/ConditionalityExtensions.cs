/*
 * Parsing helpers for condition bodies. GetFirstKeyValuePair accepts only a Dictionary<object,
 * object> with exactly one entry and throws otherwise. Get strips the "Condition::" prefix and
 * returns the first condition with that name, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ResearchUtilities.ModelModifications.Conditionality.Constants;
using ResearchUtilities.ModelModifications.Conditionality.Constructs;

namespace ResearchUtilities.ModelModifications.Conditionality.Extensions
{
    public static class ConditionalityExtensions
    {
        public static KeyValuePair<object, object> GetFirstKeyValuePair(this object val)
        {
            if (val is Dictionary<object, object> s && s.Count == 1)
                return s.First();

            throw new Exception("Could not parse");
        }

        public static Condition Get(this List<Condition> conditions, string conditionReference)
        {
            // Expects the prefix to be present, since callers check StartsWith first. For example,
            // "Condition::HasX" looks up "HasX".
            return conditions.FirstOrDefault(x => x.Name == conditionReference.Substring(LogicalIds.ConditionPrefix.Length, conditionReference.Length - LogicalIds.ConditionPrefix.Length));
        }
    }
}
