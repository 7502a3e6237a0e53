namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// Outcome of running the checking filters on a source file value.
    /// </summary>
    public enum MatchType
    {
        PassedAlgorithm,
        FailedAlgorithm,
        /// <summary>
        /// Neither passed nor failed.
        /// </summary>
        Indeterminate
    }
}
