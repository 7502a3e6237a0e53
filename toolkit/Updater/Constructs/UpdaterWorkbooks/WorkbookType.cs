namespace Updater.Constructs.UpdaterWorkbooks
{
    /// <summary>
    /// The role of a workbook in an update
    /// </summary>
    public enum WorkbookType
    {
        /// <summary>
        /// Values follow declaration order, so Custom is 0 and Result is 3; reordering changes
        /// their integer values.
        /// </summary>
        Custom,
        Original,
        New,
        Result
    }
}
