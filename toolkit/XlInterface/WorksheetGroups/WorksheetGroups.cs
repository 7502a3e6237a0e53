namespace XlInterface.WorksheetGroups
{
    /// <summary>The row and column groupings of a worksheet.</summary>
    public class WorksheetGroups
    {
        /// <summary>
        /// The worksheet is stored exactly as passed. Null is not rejected.
        /// </summary>
        public WorksheetGroups(IWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        public IWorksheet Worksheet { get; }
    }
}
