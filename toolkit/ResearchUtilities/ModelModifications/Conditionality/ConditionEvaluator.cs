/*
 * Reads a YAML document of named conditions and row modifications, and builds a Condition for each
 * named entry. It then replaces every inline condition and "Condition::" reference inside the row
 * modifications with its evaluated string. All conditions share one list, so a condition can
 * reference only those built before it. Row modifications whose IsSkipped value resolves to true
 * are dropped. The whole object, conditions included, is then written back to YAML.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality.Constants;
using ResearchUtilities.ModelModifications.Conditionality.Constructs;
using ResearchUtilities.ModelModifications.Conditionality.Extensions;
using ModelModification.Serialization;

namespace ResearchUtilities.ModelModifications.Conditionality
{
    public class ConditionEvaluator
    {
        private const string InlineConditionName = "InlineCondition";
        private const string IsSkippedPropertyName = "IsSkipped";

        private readonly LanvoraWorkbook _lanvoraWorkbook;

        public ConditionEvaluator(LanvoraWorkbook lanvoraWorkbook)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
        }

        /// <summary>
        /// Rewrites the dictionary in place and recurses into nested dictionaries. Lists and other
        /// values are not walked. A reference that names no known condition stays as its text.
        /// </summary>
        private void ParseCondition(Dictionary<object, object> dictionary, List<Condition> conditions)
        {
            // Enumerates a copy of the entries, because assigning dictionary[pair.Key] while
            // enumerating the dictionary itself would throw.
            foreach (var pair in dictionary.ToList())
            {
                switch (pair.Value)
                {
                    // This case must come before the general dictionary case. Otherwise a
                    // one-entry operator map such as Fn::Not would be recursed into instead of
                    // being replaced by "true" or "false".
                    case Dictionary<object, object> inlineCondition when inlineCondition.Count == 1 && LogicalIds.Operators.Contains(inlineCondition.First().Key.ToString()):
                    {
                        // using "InlineCondition" as name because the name is not important for evaluating inline conditions
                        var snippet = new Condition(InlineConditionName, inlineCondition.GetFirstKeyValuePair(), conditions, _lanvoraWorkbook);

                        // inline condition must be evaluated to a boolean value for sake of consistency
                        dictionary[pair.Key] = snippet.Evaluation.Value;

                        break;
                    }
                    case Dictionary<object, object> branch:
                        ParseCondition(branch, conditions);
                        break;
                    case string conditionReferenceString when conditionReferenceString.StartsWith(LogicalIds.ConditionPrefix):
                    {
                        var condition = conditions.Get(conditionReferenceString);

                        if (condition != null)
                        {
                            var value = condition.Evaluation.Value;
                            dictionary[pair.Key] = value;
                        }

                        break;
                    }
                }
            }
        }

        public string Evaluate(string input)
        {
            var ymlObject = YmlSerializer.DeserializeFromYaml<ModelModificationAndConditionsWrapper>(input);

            var conditions = new List<Condition>();

            // Conditions is optional; without it, only inline conditions are resolved and every
            // reference is left as text.
            if (ymlObject.Conditions != null)
            {
                foreach (var pair in ymlObject.Conditions)
                {
                    var condition = new Condition(pair.Key, pair.Value.GetFirstKeyValuePair(), conditions, _lanvoraWorkbook);
                    conditions.Add(condition);
                }
            }

            // Runs before the skip filter so that an IsSkipped given as a reference or inline
            // condition is already "true" or "false". A row is kept unless that value parses as
            // boolean true: "True" drops it, while "false", "yes" or a missing key keep it. Only
            // top-level keys are checked.
            foreach (var rowModification in ymlObject.RowModifications) ParseCondition(rowModification, conditions);

            // Remove skipped row modifications
            ymlObject.RowModifications = ymlObject.RowModifications
                .Where(rm => !rm.ContainsKey(IsSkippedPropertyName) || !bool.TryParse(rm[IsSkippedPropertyName].ToString(), out var isSkipped) || !isSkipped)
                .ToList();

            return YmlSerializer.SerializeToYaml(ymlObject);
        }
    }
}
