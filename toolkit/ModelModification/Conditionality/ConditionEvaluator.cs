/*
 * Evaluates the named and inline conditions in a YAML modification template against the workbook,
 * then writes the results back into the template. Evaluate deserializes the input and builds each
 * named Condition in order, giving each one the list built so far. It then walks every
 * row-modification dictionary through ParseCondition, which swaps evaluated results in place of
 * inline operator dictionaries and "Condition::" references. Finally it drops rows whose IsSkipped
 * value parses to true and serializes the template back to YAML.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using ModelModification.Conditionality.Constructs;
using ModelModification.Conditionality.Extensions;
using ModelModification.Serialization;

namespace ModelModification.Conditionality
{
    public class ConditionEvaluator
    {
        private const string InlineConditionName = "InlineCondition";
        private const string IsSkippedPropertyName = "IsSkipped";

        private readonly LanvoraWorkbook _lanvoraWorkbook;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lanvoraWorkbook">The workbook being modified</param>
        public ConditionEvaluator(LanvoraWorkbook lanvoraWorkbook)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
        }

        private void ParseCondition(Dictionary<object, object> dictionary, List<Condition> conditions)
        {
            // Loops over a snapshot of the entries, so values can be overwritten during the loop.
            foreach (var keyValuePair in dictionary.ToList())
            {
                switch (keyValuePair.Value)
                {
                    // A one-entry dictionary keyed by a logical operator is treated as an inline
                    // condition and replaced by its result. This case must stay above the general
                    // dictionary case, because the switch takes the first case that matches.
                    case Dictionary<object, object> inlineCondition when inlineCondition.Count == 1 && Constants.LogicalIds.Operators.Contains(inlineCondition.First().Key.ToString()):
                    {
                        var values = inlineCondition;
                        var evaluationInstance = new Condition(InlineConditionName, values.GetFirstKeyValuePair(), conditions, _lanvoraWorkbook);
                        dictionary[keyValuePair.Key] = evaluationInstance.Evaluation.Item2;
                        continue;
                    }
                    // Any other nested dictionary is rewritten in place by recursion.
                    case Dictionary<object, object> embeddedDictionary:
                    {
                        var values = embeddedDictionary;
                        ParseCondition(values, conditions);
                        continue;
                    }
                    case string ifFnConditionName:
                    {
                        // Strings without the prefix, and references with no matching condition,
                        // are left as written.
                        if (!ifFnConditionName.StartsWith("Condition::"))
                        {
                            continue;
                        }

                        var source = conditions.Get(ifFnConditionName);
                        if (source == null)
                        {
                            continue;
                        }

                        var target = source.Evaluation.Item2;
                        dictionary[keyValuePair.Key] = target;
                        break;
                    }
                }
            }
        }

        public string Evaluate(string input)
        {
            var modificationTemplate = YmlSerializer.DeserializeFromYaml<ModelModificationAndConditionsWrapper>(input);
            var conditions = new List<Condition>();
            // With no Conditions section the list stays empty, so every "Condition::" reference
            // keeps its raw string.
            if (modificationTemplate.Conditions != null)
            {
                foreach (var keyValuePair in modificationTemplate.Conditions)
                {
                    // The condition is added only after it is constructed, so it sees only the
                    // conditions declared before it.
                    var condition = new Condition(keyValuePair.Key, keyValuePair.Value.GetFirstKeyValuePair(), conditions, _lanvoraWorkbook);
                    conditions.Add(condition);
                }
            }

            foreach (var dictionary in modificationTemplate.RowModifications)
            {
                ParseCondition(dictionary, conditions);
            }

            // This runs after ParseCondition so that a condition reference in IsSkipped is already
            // resolved. A row is dropped only when IsSkipped parses as true: "True" drops it,
            // while "false", "maybe" or a missing key keep it.
            modificationTemplate.RowModifications = modificationTemplate.RowModifications.Where(rm => !rm.ContainsKey(IsSkippedPropertyName) || !bool.TryParse(rm[IsSkippedPropertyName].ToString(), out var isSkippedValue) || !isSkippedValue).ToList();

            return YmlSerializer.SerializeToYaml(modificationTemplate);
        }
    }
}
