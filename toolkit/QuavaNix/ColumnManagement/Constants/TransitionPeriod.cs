namespace QuavaNix.ColumnManagement.Constants
{
    /// <summary>
    /// The transition period types of a period header (Q1T-2020, FYS2021, …); a normal period has none ("").
    /// </summary>
    public static class TransitionPeriod
    {
        public const string Transition = "T";
        /// <summary>
        /// Period accepts a stub only on quarter or half periods, never on FY.
        /// </summary>
        public const string Stub = "S";
        public const string Combination = "C";
    }
}
