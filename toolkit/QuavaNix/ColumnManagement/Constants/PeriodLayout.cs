namespace QuavaNix.ColumnManagement.Constants
{
    /// <summary>
    /// The sub-year periods of a standard worksheet: quarters and fiscal years (QFY), halves and fiscal years (HFY),
    /// or quarters, halves and fiscal years (QHFY, hybrid). The names ToString gives are QFY, HFY and QHFY (as AA.PeriodLayout).
    /// The callers use other names too: they stand beside the three, with the same value. The order matters: of names
    /// with one value, ToString gives the one its binary search over the sorted names finds (the 8th, 16th and 24th).
    /// </summary>
    public enum PeriodLayout
    {
        /// <summary>
        /// Every name in a group shares one value, so Enum.Parse accepts any alias and they all
        /// compare equal. Adding or renaming a name can change which one ToString returns.
        /// </summary>
        Qfy = 0, QuarterFiscalYear = 0, Quarterly = 0, QuarterlyAnnual = 0, QuarterlyCalendarYear = 0, Quarters = 0, QQFY = 0,
        QFY = 0,
        Q = 0,

        Hfy = 1, HalfFiscalYear = 1, HalfYear = 1, HalfYearly = 1, HalfyearlyCalendarYear = 1, SemiAnnual = 1,
        HFY = 1,
        BalanceDates = 1, H = 1,

        Qhfy = 2, QHfy = 2, Hybrid = 2, HYBRID = 2, FiveColumns = 2,
        QHFY = 2,
        Quarter = 2, QuarterlyHalfYear = 2, QuarterlyHalfYearly = 2, QuarterlyHalfYearFY = 2, QuarterlySemiAnnual = 2, QQHFY = 2, TTM = 2, Y = 2
    }
}
