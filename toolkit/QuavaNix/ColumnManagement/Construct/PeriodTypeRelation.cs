/*
 * Pairs a short identifier with the prefix that period strings use for each period type. Period
 * compares its PeriodType with PeriodTypeString, for example "FY" for fiscal years.
 */
namespace QuavaNix.ColumnManagement.Construct
{
    public static class PeriodTypeRelations
    {
        public static PeriodTypeRelation Quarter { get; } = new PeriodTypeRelation("Q", "Q");
        /// <summary>
        /// Absolute has a null PeriodTypeString, so Period's type checks never match it.
        /// </summary>
        public static PeriodTypeRelation Absolute { get; } = new PeriodTypeRelation("A", null);
        public static PeriodTypeRelation Half { get; } = new PeriodTypeRelation("H", "H");
        public static PeriodTypeRelation FiscalYear { get; } = new PeriodTypeRelation("F", "FY");
    }

    public struct PeriodTypeRelation
    {
        public string Identifier { get; }
        public string PeriodTypeString { get; }

        public PeriodTypeRelation(string identifier, string periodTypeString)
        {
            Identifier = identifier;
            PeriodTypeString = periodTypeString;
        }

        public override string ToString()
        {
            // Returns the short identifier, such as "F" for FiscalYear, not "FY".
            return Identifier.ToString();
        }
    }
}
