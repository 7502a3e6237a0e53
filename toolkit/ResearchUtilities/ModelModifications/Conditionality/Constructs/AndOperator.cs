/*
 * Conjunction node: each list item must be a one-entry map, which LogicalOperatorFactory turns
 * into a child operator. Evaluate is true only when every child's Result is true. All stops at the
 * first false child, so later children are not evaluated, and an empty list gives true.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality.Extensions;
using ResearchUtilities.ModelModifications.Conditionality.Factories;

namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public class AndOperator : LogicalOperator
    {
        public List<LogicalOperator> LogicalOperators { get; }

        public AndOperator(List<object> items, LanvoraWorkbook lanvoraWorkbook)
        {
            LogicalOperators = new List<LogicalOperator>();

            foreach (var item in items)
                LogicalOperators.Add(LogicalOperatorFactory.Create(item.GetFirstKeyValuePair(), lanvoraWorkbook));
        }

        protected override bool Evaluate()
        {
            return LogicalOperators.All(o => o.Result);
        }
    }
}
