namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// A change the differ detected on one row of a diffed worksheet
    /// </summary>
    public interface IWorkbookDifferModification
    {
        /// <summary>
        /// Name of the row the change was detected on.
        /// </summary>
        string RowName { get; }
    }
}
