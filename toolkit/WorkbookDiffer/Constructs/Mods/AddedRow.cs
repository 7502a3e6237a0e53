using XlInterface;

namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// A row of the modified workbook that the origin workbook does not have
    /// </summary>
    public class AddedRow
    {
        /// <summary>
        /// Only keeps the two values it is given.
        /// </summary>
        public AddedRow(IRange oldRow, string previousRowName)
        {
            OldRow = oldRow;
            PreviousRowName = previousRowName;
        }

        /// <summary>
        /// The row in the modified workbook
        /// </summary>
        public IRange OldRow { get; }

        /// <summary>
        /// Name of the row that precedes the added row.
        /// </summary>
        public string PreviousRowName { get; }
    }
}
