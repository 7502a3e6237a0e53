namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// A row the user added, with the name of the row it follows
    /// </summary>
    public class AddedRowMod : IWorkbookDifferModification
    {
        /// <summary>
        /// Keeps the row's name, the name of the row it follows, and the row itself.
        /// </summary>
        public AddedRowMod(string rowName, string previousLanvoraRowName, AddedRow rowObject)
        {
            RowName = rowName;
            PreviousLanvoraRowName = previousLanvoraRowName;
            RowObject = rowObject;
        }

        public string RowName { get; }

        /// <summary>
        /// The name of the row after which the added row is placed
        /// </summary>
        public string PreviousLanvoraRowName { get; set; }

        /// <summary>
        /// The added row as it was read from the modified workbook.
        /// </summary>
        public AddedRow RowObject { get; }
    }
}
