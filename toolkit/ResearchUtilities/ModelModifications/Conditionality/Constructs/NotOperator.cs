/*
 * Negation node: the single item must be a one-entry map, which LogicalOperatorFactory turns into
 * the child. Evaluate returns the inverse of that child's cached Result.
 */
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality.Extensions;
using ResearchUtilities.ModelModifications.Conditionality.Factories;

namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public class NotOperator : LogicalOperator
    {
        public LogicalOperator LogicalOperator { get; }

        public NotOperator(object item, LanvoraWorkbook lanvoraWorkbook)
        {
            LogicalOperator = LogicalOperatorFactory.Create(item.GetFirstKeyValuePair(), lanvoraWorkbook);
        }

        protected override bool Evaluate()
        {
            return !LogicalOperator.Result;
        }
    }
}
