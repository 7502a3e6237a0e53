using System.Collections.Generic;
using QuavaNix;
using ModelModification.Conditionality.Constructs;

namespace ModelModification.Conditionality.Factories
{
    /// <summary>
    /// Factory for building <see cref="LogicalOperator"/> instances
    /// </summary>
    public static class LogicalOperatorFactory
    {
        /// <summary>
        /// Factory method for building <see cref="LogicalOperator"/> instances
        /// </summary>
        /// <param name="lanvoraWorkbook">The workbook being modified</param>
        /// <param name="conditionBody">The condition body with callable Fn operator and condition list</param>
        public static LogicalOperator Create(KeyValuePair<object, object> conditionBody, LanvoraWorkbook lanvoraWorkbook)
        {
            // The key must be a string that matches exactly. Any other key, or a non-string key,
            // returns null, so callers must handle null.
            switch (conditionBody.Key as string)
            {
                case "Fn::RangeExists":
                    return new RangeExistsOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case "Fn::And":
                    return new AndOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case "Fn::Or":
                    return new OrOperator(conditionBody.Value as List<object>, lanvoraWorkbook);
                case "Fn::Not":
                    // Not receives its value unchanged. The others cast theirs with `as`, so a
                    // value that is not a list reaches them as null.
                    return new NotOperator(conditionBody.Value, lanvoraWorkbook);
            }

            return null;
        }
    }
}
