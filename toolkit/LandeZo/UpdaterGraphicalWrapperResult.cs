namespace LandeZo
{
    /// <summary>
    /// How a run of the updater through the graphical wrapper ended
    /// </summary>
    public enum UpdaterGraphicalWrapperResult
    {
        /// <summary>
        /// Success is the zero value, so an unset result reads as Success.
        /// </summary>
        Success,
        Failed,
        Cancelled
    }
}
