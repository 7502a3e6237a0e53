/*
 * Eight comparison operators numbered 0 to 7, each with one longer alias of equal value.
 */
namespace XlInterface
{
    public enum FormatConditionOperator
    {
        Between = 0,
        NotBetween = 1,
        Equal = 2,
        NotEqual = 3,
        Greater = 4,
        Less = 5,
        GreaterEqual = 6,
        LessEqual = 7,
        /// <summary>
        /// Because the values repeat, ToString on an alias may return the primary name instead.
        /// </summary>
        EqualTo = Equal,
        NotEqualTo = NotEqual,
        GreaterThan = Greater,
        LessThan = Less,
        GreaterThanOrEqualTo = GreaterEqual,
        LessThanOrEqualTo = LessEqual,
    }
}
