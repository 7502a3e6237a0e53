namespace WorkbookDiffer.Constructs
{
    /// <summary>
    /// Kinds used to print the cells of a model modification
    /// </summary>
    public static class ModelModificationPP
    {
        /// <summary>
        /// Formula is listed first, so it is the default value.
        /// </summary>
        public enum CellTypes
        {
            Formula,
            Constant,
            Empty
        }
    }
}
