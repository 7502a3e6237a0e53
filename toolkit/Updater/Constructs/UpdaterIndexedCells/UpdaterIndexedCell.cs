/*
 * Pairs one workbook cell with its row name, column and CellIndex, resolved against an
 * UpdaterWorkbook. Each constructor fills the same properties, either from a CellIndex looked up
 * through the workbook or from a row name and column passed in directly. The standard worksheet
 * that owns the cell is found only when first read.
 */
using System;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using WorkbookDiffer.Constructs;
using XlInterface;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Constructs.UpdaterIndexedCells
{
    public abstract class UpdaterIndexedCell
    {
        public IRange Cell { get; }
        public IndexedCell IndexedCell { get; }
        public string RowName { get; }
        public Column Column { get; }
        public UpdaterWorkbook UpdaterWorkbook { get; }
        public StandardWorksheet StandardWorksheet => standardWorksheet.Value;
        public CellIndex CellIndex { get; set; }

        /// <summary>
        /// Resolved on the first read of StandardWorksheet, so a cell with no matching standard
        /// worksheet throws there, not during construction.
        /// </summary>
        private Lazy<StandardWorksheet> standardWorksheet;

        /// <summary>
        /// The index must resolve in the workbook, because IndexedCell.Cell is read at once and
        /// GetIndexedCell returns null when the row or column is not found.
        /// </summary>
        public UpdaterIndexedCell(IRange cell, CellIndex cellIndex, UpdaterWorkbook updaterWorkbook)
        {
            IndexedCell = updaterWorkbook.GetIndexedCell(cellIndex);
            Cell = IndexedCell.Cell;
            RowName = cellIndex.RowName;
            Column = cellIndex.Column;
            UpdaterWorkbook = updaterWorkbook;
            standardWorksheet = new Lazy<StandardWorksheet>(() => GetStandardWorksheet(UpdaterWorkbook, Cell));
            CellIndex = cellIndex;
        }

        public UpdaterIndexedCell(CellIndex cellIndex, UpdaterWorkbook updaterWorkbook)
        {
            IndexedCell = updaterWorkbook.GetIndexedCell(cellIndex);
            Cell = IndexedCell.Cell;
            RowName = cellIndex.RowName;
            Column = cellIndex.Column;
            UpdaterWorkbook = updaterWorkbook;
            standardWorksheet = new Lazy<StandardWorksheet>(() => GetStandardWorksheet(UpdaterWorkbook, Cell));
            CellIndex = cellIndex;
        }

        /// <summary>
        /// Keeps the supplied cell and does not read IndexedCell, so IndexedCell may be null here;
        /// CellIndex is rebuilt from rowName and column.
        /// </summary>
        public UpdaterIndexedCell(IRange cell, string rowName, Column column, UpdaterWorkbook updaterWorkbook)
        {
            IndexedCell = updaterWorkbook.GetIndexedCell(rowName, column);
            Cell = cell;
            RowName = rowName;
            Column = column;
            UpdaterWorkbook = updaterWorkbook;
            standardWorksheet = new Lazy<StandardWorksheet>(() => GetStandardWorksheet(UpdaterWorkbook, Cell));
            CellIndex = new CellIndex(RowName, Column);
        }

        /// <summary>
        /// Builds a new IndexedCell from the current Cell, RowName and Column rather than returning
        /// the one looked up at construction.
        /// </summary>
        public IndexedCell ToIndexedCell()
        {
            return new IndexedCell(Cell, RowName, Column);
        }

        private StandardWorksheet GetStandardWorksheet(LanvoraWorkbook workbook, IRange cell)
        {
            var standardWorksheet = workbook.GetStandardWorksheetByRange(cell);
            if (standardWorksheet == null)
            {
                throw new ArgumentException("The provided workbook does not have a standard worksheet" +
                    " for the cell in worksheet " + cell.Worksheet.Name);
            }

            return standardWorksheet;
        }
    }
}
