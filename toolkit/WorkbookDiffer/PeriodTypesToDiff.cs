namespace WorkbookDiffer
{
    /// <summary>
    /// The period columns to diff. Dates are the historical (reported) periods and Drivers the forecast periods.
    /// </summary>
    public enum PeriodTypesToDiff
    {
        AllHistorical,
        /// <summary>
        /// Aliases share values, so Dates equals AllHistorical and Drivers equals AllForecasted.
        /// </summary>
        Dates = AllHistorical,
        AllForecasted,
        Drivers = AllForecasted,
        Mrq,
        MrqPlusOne
    }
}
