namespace QuavaNix.ColumnManagement.Constants
{
    /// <summary>
    /// The sub-year periods of a standard worksheet: quarters and fiscal years (QFY), halves and fiscal years (HFY), or quarters, halves and fiscal years (QHFY, hybrid).
    /// </summary>
    public enum PeriodLayout
    {
        QFY = 0,
        HFY = 1,
        QHFY = 2,

        // Other names the callers use for the same three layouts.
        Qfy = QFY, QuarterFiscalYear = QFY, Quarterly = QFY, QuarterlyAnnual = QFY, QuarterlyCalendarYear = QFY, Quarters = QFY, QQFY = QFY, Q = QFY,
        Hfy = HFY, HalfFiscalYear = HFY, HalfYear = HFY, HalfYearly = HFY, HalfyearlyCalendarYear = HFY, SemiAnnual = HFY, BalanceDates = HFY, H = HFY,
        Qhfy = QHFY, QHfy = QHFY, Hybrid = QHFY, HYBRID = QHFY, FiveColumns = QHFY, Quarter = QHFY, QuarterlyHalfYear = QHFY, QuarterlyHalfYearly = QHFY,
        QuarterlyHalfYearFY = QHFY, QuarterlySemiAnnual = QHFY, QQHFY = QHFY, TTM = QHFY, Y = QHFY
    }
}
