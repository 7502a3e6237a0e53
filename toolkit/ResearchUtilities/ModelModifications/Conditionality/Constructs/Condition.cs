/*
 * Pairs an operator tree with the two strings it reports. The constructor first asks
 * LogicalOperatorFactory for an operator. When that yields null and the key is Fn::If, the body is
 * read as a three-item list: a test, a true value and a false value. Any other key throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality.Constants;
using ResearchUtilities.ModelModifications.Conditionality.Extensions;
using ResearchUtilities.ModelModifications.Conditionality.Factories;

namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public class Condition
    {
        /// <summary>
        /// Conditions that are not Fn::If keep these defaults, so their references resolve to
        /// "true" or "false" and can feed the IsSkipped check.
        /// </summary>
        public string ValueIfTrue { get; } = "true";
        public string ValueIfFalse { get; } = "false";

        public Condition(string name, KeyValuePair<object, object> conditionBody, List<Condition> conditions, LanvoraWorkbook lanvoraWorkbook)
        {
            Name = name;

            var logicalOperator = LogicalOperatorFactory.Create(conditionBody, lanvoraWorkbook);

            if (logicalOperator != null)
            {
                LogicalOperator = logicalOperator;
                return;
            }

            if (conditionBody.Key.ToString() == LogicalIds.If)
            {
                var ifBody = conditionBody.Value as List<object>;

                // A "Condition::" test reuses the earlier condition's operator, sharing its cached
                // Result but not its strings. For example, [Condition::HasX, "A", "B"] gives "A"
                // when HasX is true.
                if (ifBody[0] is string conditionReferenceString && conditionReferenceString.StartsWith(LogicalIds.ConditionPrefix))
                    LogicalOperator = conditions.Get(conditionReferenceString)?.LogicalOperator;
                else
                    LogicalOperator = LogicalOperatorFactory.Create(ifBody[0].GetFirstKeyValuePair(), lanvoraWorkbook);

                ValueIfTrue = ifBody[1].ToString();
                ValueIfFalse = ifBody[2].ToString();

                return;
            }

            throw new NotSupportedException("Logical id is not supported.");
        }

        public string Name { get; }

        public LogicalOperator LogicalOperator { get; }

        public (bool IsTrue, string Value) Evaluation => (LogicalOperator.Result, LogicalOperator.Result ? ValueIfTrue : ValueIfFalse);
    }
}
