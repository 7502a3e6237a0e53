/*
 * Holds the keys recognised in condition bodies and the prefix that marks a reference to a named
 * condition.
 */
namespace ResearchUtilities.ModelModifications.Conditionality.Constants
{
    public static class LogicalIds
    {
        public const string RangeExists = "Fn::RangeExists";
        public const string And = "Fn::And";
        public const string Or = "Fn::Or";
        public const string Not = "Fn::Not";
        public const string If = "Fn::If";
        public const string ConditionPrefix = "Condition::";

        /// <summary>
        /// ConditionEvaluator checks this set to treat a one-entry map as an inline condition; it
        /// includes Fn::If, which Condition handles itself.
        /// </summary>
        private static readonly string[] _operators = { RangeExists, And, Or, Not, If };

        public static string[] Operators => _operators;
    }
}
