namespace Updater.CellResolutions
{
    /// <summary>
    /// The workbook a resolved formula was taken from
    /// </summary>
    public enum SourceWorkbook
    {
        /// <summary>
        /// Custom is reported whenever the custom cell was taken, ahead of the workbook kind check.
        /// </summary>
        Custom,
        New,
        Result
    }
}
