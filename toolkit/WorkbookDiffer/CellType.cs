namespace WorkbookDiffer
{
    /// <summary>
    /// The kind of cells of a period to diff: inputs (hardcodes) or movements (formulas)
    /// </summary>
    public enum CellType
    {
        /// <summary>
        /// Listed first, so Inputs is the default value, 0.
        /// </summary>
        Inputs,
        Movements
    }
}
