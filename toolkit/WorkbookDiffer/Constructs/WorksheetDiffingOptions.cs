namespace WorkbookDiffer.Constructs
{
    /// <summary>
    /// Which worksheet to diff and the named rows around its working range: the rows after the start row
    /// up to the row before the end row are diffed (the end row starts the next section, diffed on its own).
    /// </summary>
    public class WorksheetDiffingOptions
    {
        public WorksheetDiffingOptions(string worksheetName, string startRowName, string endRowName,
            int firstNamedRowsColumnNumber = 1, int? lastColumnSearchedNumber = null)
        {
            WorksheetName = worksheetName;
            StartRowName = startRowName;
            EndRowName = endRowName;
            FirstNamedRowsColumnNumber = firstNamedRowsColumnNumber;
            LastColumnSearchedNumber = lastColumnSearchedNumber;
        }

        public string WorksheetName { get; }
        public string StartRowName { get; }
        public string EndRowName { get; }
        /// <summary>
        /// The offsets are fixed. The start row is skipped (+1), and the diff stops one row above
        /// the end row (-1).
        /// </summary>
        public int? StartRowOffset { get; } = 1;
        public int? EndRowOffset { get; } = -1;
        /// <summary>
        /// Column number that holds the row names. It defaults to the first column.
        /// </summary>
        public int FirstNamedRowsColumnNumber { get; }
        public int? LastColumnSearchedNumber { get; }
    }
}
