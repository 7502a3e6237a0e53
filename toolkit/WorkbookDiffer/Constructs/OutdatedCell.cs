/*
 * Wraps one result-workbook indexed cell, exposing its column, range, row name, worksheet and
 * index through pass-through getters that read the wrapped cell on each access. It can be built
 * from a row name and period looked up in the result workbook, or from an existing indexed cell.
 */
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using WorkbookDiffer.Constructs;
using XlInterface;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;

namespace WorkbookDiffer.Constructs
{
    public class OutdatedCell
    {
        public ResultIndexedCell IndexedCell { get; }
        public Column Column => IndexedCell.Column;
        public IRange Cell => IndexedCell.Cell;
        public string RowName => IndexedCell.RowName;
        public string WorksheetName => Cell.Worksheet.Name;
        public CellIndex CellIndex => IndexedCell.CellIndex;

        public StandardWorksheet StandardWorksheet => IndexedCell.StandardWorksheet;

        public OutdatedCell(Period period, string rowName, ResultUpdaterWorkbook resultWorkbook)
        {
            IndexedCell = resultWorkbook.GetIndexedCell(rowName, period);
        }

        public OutdatedCell(ResultIndexedCell resultIndexedCell)
        {
            IndexedCell = resultIndexedCell;
        }
    }
}
