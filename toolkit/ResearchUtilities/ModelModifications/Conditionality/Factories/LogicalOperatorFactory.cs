/*
 * Builds the operator node named by a condition body's key: RangeExists, And and Or read the value
 * as a list, while Not passes it whole.
 */
using System.Collections.Generic;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality.Constants;
using ResearchUtilities.ModelModifications.Conditionality.Constructs;

namespace ResearchUtilities.ModelModifications.Conditionality.Factories
{
    public static class LogicalOperatorFactory
    {
        public static LogicalOperator Create(KeyValuePair<object, object> conditionBody, LanvoraWorkbook lanvoraWorkbook)
        {
            // Each case matches only a string key equal to the constant. Any other key, Fn::If
            // included, returns null, which Condition takes as its cue to try Fn::If handling.
            switch (conditionBody.Key)
            {
                case LogicalIds.RangeExists:
                    return new RangeExistsOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case LogicalIds.And:
                    return new AndOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case LogicalIds.Or:
                    return new OrOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case LogicalIds.Not:
                    return new NotOperator(conditionBody.Value, lanvoraWorkbook);
            }

            return null;
        }
    }
}
