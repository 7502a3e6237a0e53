using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using XlInterface;

namespace WorkbookDiffer.Constructs.WorkbookDifferCells
{
    /// <summary>
    /// A cell of a diffed row, typed by its content (formula, constant or blank)
    /// </summary>
    public abstract class DifferCell
    {
        /// <summary>
        /// The cell's kind is fixed by the subclass chosen when it is created.
        /// </summary>
        protected DifferCell(IndexedCell indexedCell)
        {
            IndexedCell = indexedCell;
        }

        public IndexedCell IndexedCell { get; }

        /// <summary>
        /// Forwards to IndexedCell, so every kind of cell reports the same position.
        /// </summary>
        public IRange Cell => IndexedCell.Cell;

        public string RowName => IndexedCell.RowName;

        public Column Column => IndexedCell.Column;
    }
}
