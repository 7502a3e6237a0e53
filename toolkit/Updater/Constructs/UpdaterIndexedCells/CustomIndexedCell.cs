/*
 * Ties an indexed cell to the custom workbook of an update, since every constructor accepts only a
 * CustomUpdaterWorkbook. The three constructors hand on to UpdaterIndexedCell a range with a row
 * name and column, a range with a CellIndex, or a CellIndex alone.
 */
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.Constructs.UpdaterIndexedCells
{
    /// <summary>
    /// An indexed cell of the custom workbook of an update
    /// </summary>
    public class CustomIndexedCell : UpdaterIndexedCell
    {
        public CustomIndexedCell(IRange cell, string rowName, Column column, CustomUpdaterWorkbook updaterWorkbook)
            : base(cell, rowName, column, updaterWorkbook)
        {
        }

        public CustomIndexedCell(IRange cell, CellIndex cellIndex, CustomUpdaterWorkbook updaterWorkbook)
            : base(cell, cellIndex, updaterWorkbook)
        {
        }

        public CustomIndexedCell(CellIndex cellIndex, CustomUpdaterWorkbook updaterWorkbook)
            : base(cellIndex, updaterWorkbook)
        {
        }
    }
}
