namespace Updater.Constructs
{
    /// <summary>
    /// How a merge conflict is resolved: None asks the conflict resolution GUI
    /// </summary>
    public enum MergeConflictChoice
    {
        /// <summary>
        /// Never a valid answer from the GUI; any None cancels the whole resolution.
        /// </summary>
        None,
        UseMyChange,
        UseLanvoraChange
    }
}
