/*
 * Ties an indexed cell to the new workbook of an update, since every constructor accepts only a
 * NewUpdaterWorkbook. The three constructors hand on to UpdaterIndexedCell a range with a row name
 * and column, a range with a CellIndex, or a CellIndex alone.
 */
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.Constructs.UpdaterIndexedCells
{
    /// <summary>
    /// An indexed cell of the new workbook of an update
    /// </summary>
    public class NewIndexedCell : UpdaterIndexedCell
    {
        public NewIndexedCell(IRange cell, string rowName, Column column, NewUpdaterWorkbook updaterWorkbook)
            : base(cell, rowName, column, updaterWorkbook)
        {
        }

        public NewIndexedCell(IRange cell, CellIndex cellIndex, NewUpdaterWorkbook updaterWorkbook)
            : base(cell, cellIndex, updaterWorkbook)
        {
        }

        public NewIndexedCell(CellIndex cellIndex, NewUpdaterWorkbook updaterWorkbook)
            : base(cellIndex, updaterWorkbook)
        {
        }
    }
}
