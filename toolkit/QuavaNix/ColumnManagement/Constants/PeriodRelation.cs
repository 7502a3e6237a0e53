namespace QuavaNix.ColumnManagement.Constants
{
    /// <summary>
    /// A period's relation to another period, for ColumnManager.GetRelativePeriod.
    /// </summary>
    public enum PeriodRelation
    {
        /// <summary>
        /// Only 0 means the next year. Every alias below is 1, so GetRelativePeriod cannot tell
        /// them apart.
        /// </summary>
        SamePeriodNextYear = 0,
        SamePeriodPreviousYear = 1,

        // Other names the callers use for the same period of the previous year.
        PreviousYear = SamePeriodPreviousYear, SameColPreviousYear = SamePeriodPreviousYear, Before = SamePeriodPreviousYear,
        Mro = SamePeriodPreviousYear, Year = SamePeriodPreviousYear, Same = SamePeriodPreviousYear, Current = SamePeriodPreviousYear
    }
}
