/*
 * Ties an indexed cell to the result workbook of an update. Each constructor passes its arguments
 * unchanged to UpdaterIndexedCell, and only a ResultUpdaterWorkbook is accepted.
 */
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.Constructs.UpdaterIndexedCells
{
    /// <summary>
    /// An indexed cell of the result workbook of an update
    /// </summary>
    public class ResultIndexedCell : UpdaterIndexedCell
    {
        /// <summary>
        /// Locates the cell by row name and column.
        /// </summary>
        public ResultIndexedCell(IRange cell, string rowName, Column column, ResultUpdaterWorkbook updaterWorkbook)
            : base(cell, rowName, column, updaterWorkbook)
        {
        }

        /// <summary>
        /// Takes a prebuilt cell index with the range.
        /// </summary>
        public ResultIndexedCell(IRange cell, CellIndex cellIndex, ResultUpdaterWorkbook updaterWorkbook)
            : base(cell, cellIndex, updaterWorkbook)
        {
        }

        /// <summary>
        /// No range is passed, only the index and workbook.
        /// </summary>
        public ResultIndexedCell(CellIndex cellIndex, ResultUpdaterWorkbook updaterWorkbook)
            : base(cellIndex, updaterWorkbook)
        {
        }
    }
}
