using QuavaNix.ColumnManagement.Construct;
using XlInterface;

namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// A cell of a scratchwork column of the modified workbook
    /// </summary>
    public class ScratchworkCell
    {
        /// <summary>
        /// Holds the cell together with the row name and column it was read from.
        /// </summary>
        public ScratchworkCell(string rowName, Column column, IRange cell)
        {
            RowName = rowName;
            Column = column;
            Cell = cell;
        }

        public string RowName { get; }

        public Column Column { get; }

        public IRange Cell { get; }
    }
}
