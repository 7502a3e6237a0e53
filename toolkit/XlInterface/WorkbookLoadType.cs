namespace XlInterface
{
    /// <summary>What of a workbook's file is loaded when it is opened.</summary>
    public enum WorkbookLoadType
    {
        /// <summary>
        /// All is 0, so default(WorkbookLoadType) loads the whole file.
        /// </summary>
        All = 0,
        CellsOnly = 1,
    }
}
