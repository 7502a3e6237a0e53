using XlInterface;

namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// A worksheet of the modified workbook that the origin workbook does not have
    /// </summary>
    public class AddedWorksheet
    {
        /// <summary>
        /// Index of the worksheet it follows. It is -1 when no earlier worksheet was found.
        /// </summary>
        public readonly int worksheetIndex;

        public AddedWorksheet(IWorksheet worksheet, string afterWorksheetName, int worksheetIndex)
        {
            Worksheet = worksheet;
            AfterWorksheetName = afterWorksheetName;
            this.worksheetIndex = worksheetIndex;
        }

        public IWorksheet Worksheet { get; }

        /// <summary>
        /// The worksheet after which the added worksheet is placed, or empty when it comes first
        /// </summary>
        public string AfterWorksheetName { get; set; }
    }
}
