namespace QuavaNix.LanvoraWorkbookExtensions
{
    /// <summary>
    /// A kind of sub-year period: its prefix in period strings ("Q" of Q1-2020) and how many make a fiscal year.
    /// </summary>
    public class SubyearType
    {
        /// <summary>
        /// NumberOfPeriods is how many of these periods make one fiscal year: 4 for quarters, 2 for
        /// half years.
        /// </summary>
        public SubyearType(string subyearPrefix, int numberOfPeriods)
        {
            SubyearPrefix = subyearPrefix;
            NumberOfPeriods = numberOfPeriods;
        }

        public string SubyearPrefix { get; }

        public int NumberOfPeriods { get; }

        public override string ToString() => SubyearPrefix;
    }
}
