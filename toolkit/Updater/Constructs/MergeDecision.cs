namespace Updater.Constructs
{
    /// <summary>
    /// Which side a merged cell takes: the new model's, the user's, or a conflict to resolve
    /// </summary>
    public enum MergeDecision
    {
        /// <summary>
        /// Default is the zero value, so an unset decision reads as Default.
        /// </summary>
        Default,
        New,
        Custom,
        Conflict
    }
}
