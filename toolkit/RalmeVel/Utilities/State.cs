namespace RalmeVel.Utilities
{
    /// <summary>Where the add-in's own update stands.</summary>
    public enum State
    {
        /// <summary>
        /// Follows the update's progress: nothing newer, installer downloaded, installer started.
        /// </summary>
        NoUpdate,
        NewVersionAvailable,
        NewVersionInstalledRestartNeeded
    }
}
