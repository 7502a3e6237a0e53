/*
 * Ties an indexed cell to the original workbook of an update, since every constructor accepts only
 * an OriginalUpdaterWorkbook. The three constructors hand on to UpdaterIndexedCell a range with a
 * row name and column, a range with a CellIndex, or just a CellIndex.
 */
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.Constructs.UpdaterIndexedCells
{
    /// <summary>
    /// An indexed cell of the original workbook of an update
    /// </summary>
    public class OriginalIndexedCell : UpdaterIndexedCell
    {
        public OriginalIndexedCell(IRange cell, string rowName, Column column, OriginalUpdaterWorkbook updaterWorkbook)
            : base(cell, rowName, column, updaterWorkbook)
        {
        }

        public OriginalIndexedCell(IRange cell, CellIndex cellIndex, OriginalUpdaterWorkbook updaterWorkbook)
            : base(cell, cellIndex, updaterWorkbook)
        {
        }

        public OriginalIndexedCell(CellIndex cellIndex, OriginalUpdaterWorkbook updaterWorkbook)
            : base(cellIndex, updaterWorkbook)
        {
        }
    }
}
