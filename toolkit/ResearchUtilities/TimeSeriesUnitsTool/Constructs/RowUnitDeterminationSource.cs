namespace ResearchUtilities.TimeSeriesUnitsTool.Constructs
{
    /// <summary>Where the unit of a row came from (FunctionsMapper's TimeSeriesUnitsFinderHelper names its own three sources).</summary>
    public enum RowUnitDeterminationSource
    {
        /// <summary>
        /// TimeSeriesUnitsFinder in this namespace only ever returns the first three members.
        /// </summary>
        FromWorksheet,
        FromDatabaseRowName,
        DefaultUnit,
        UserUnitStringOnRow,
        DatabaseNames,
        DefaultMillions
    }
}
