// ReSharper disable StringLiteralTypo
// ReSharper disable IdentifierTypo

public enum PeriodCollection
{
    // General Collections
    AllPeriods = 1,
    /// <summary>
    /// AllPeriods is fixed at 1 and each later member takes the next integer, so this one is 2. No
    /// member is 0, so default(PeriodCollection) matches none of them.
    /// </summary>
    AllPeriodsExceptForecastParents,
    AllPeriodsExceptForecastLeafs,
    AllPeriodsExceptSecondNestedOrDeeper,
    
    // Annual Collections
    FyPeriods,
    FyPeriodsExceptFirst,
    ParentPeriods,
    LeafPeriods,
    FirstNestedPeriods,
    QPeriods,
    HPeriods,

    // Current Historical Leaf Collections
    HistoricalPeriods,
    HistoricalPeriodsExceptSecondNestedOrDeeper,
    
    HistoricalFyPeriods,
    HistoricalParentPeriods,
    HistoricalFyPeriodsExceptFirst,
    HistoricalStandAloneFyPeriods,
    HistoricalStandAloneFyPeriodsExceptFirst,
    HistoricalFyWithSubPeriods,
    HistoricalLeafPeriods,
    /// <summary>
    /// Numbering runs on across the group comments without a break, so this member is 21 and
    /// HistoricalQPeriods below it is 22.
    /// </summary>
    HistoricalFirstNestedPeriods,
    
    // Historicals for Q Periods
    HistoricalQPeriods,
    HistoricalQPeriodsExceptFirstSet,
    HistoricalQ1Periods,
    HistoricalQ2Periods,
    HistoricalQ3Periods,
    HistoricalQ4Periods,
    
    // Historicals for H periods
    HistoricalHPeriods,
    HistoricalHPeriodsExceptFirstSet,
    HistoricalH1Periods,
    HistoricalH2Periods,
    
    // Forecast Leaf Collections
    ForecastPeriods,
    ForecastPeriodsExceptSecondNestedOrDeeper,

    ForecastFyPeriods,
    ForecastParentPeriods,
    FirstForecastStandAloneFyPeriod,
    ForecastStandAloneFyPeriodsExcludingFirst,
    ForecastStandAloneFyPeriods,
    ForecastFyWithSubPeriods,
    ForecastLeafPeriods,
    ForecastFirstNestedPeriods,
    /// <summary>
    /// Adding, removing or reordering a member shifts the number of every member after it. That
    /// changes the meaning of any value stored or passed as an integer.
    /// </summary>
    ForecastFirstNestedPeriodsExcludingFirst,
    
    // Forecasts for Q Periods
    ForecastQPeriods,
    ForecastQPeriodsExcludingFirst,
    ForecastQ1Periods,
    ForecastQ2Periods,
    ForecastQ3Periods,
    ForecastQ4Periods,
    FirstForecastQPeriod,
    ForecastQ1PeriodsExcludingFirst,
    ForecastQ2PeriodsExcludingFirst,
    ForecastQ3PeriodsExcludingFirst,
    ForecastQ4PeriodsExcludingFirst,
    
    // Forecasts for H Periods
    ForecastHPeriods,
    ForecastH1Periods,
    ForecastH2Periods,
    FirstForecastHPeriod,
    ForecastH1PeriodsExcludingFirst,
    /// <summary>
    /// This is the last of 59 members, with value 59.
    /// </summary>
    ForecastH2PeriodsExcludingFirst
}
