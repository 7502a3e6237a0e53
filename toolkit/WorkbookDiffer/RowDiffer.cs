using System.Collections.Generic;
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;

namespace WorkbookDiffer
{
    /// <summary>
    /// Differs a excel row
    /// </summary>
    public class RowDiffer
    {
        private RowDiffProperties RowDiffProperties { get; set; }
        private LanvoraWorkbook ModWorkbook { get; }
        private LanvoraWorkbook OrigWorkbook { get; }
        private CellDiffer CellDiffer { get; }
        private IRange ValuationToggleCell { get; }
        /// <summary>
        /// Name of the toggle cell, which is looked up only on the Model worksheet.
        /// </summary>
        private const string ValuationToggleName = "MO.ValuationToggle";

        /// <summary>
        /// Each worksheet's workbook supplies the column manager used to map its cells to periods.
        /// </summary>
        public RowDiffer(StandardWorksheet modifiedWorksheet, StandardWorksheet originWorksheet)
        {
            ModWorkbook = modifiedWorksheet.LanvoraWorkbook;
            OrigWorkbook = originWorksheet.LanvoraWorkbook;
            CellDiffer = new CellDiffer(modifiedWorksheet, originWorksheet);

            // Only Model looks for the toggle, and the match is case-sensitive. Elsewhere the cell
            // stays null and no row is treated as the toggle row.
            if (modifiedWorksheet.Name.Equals("Model"))
            {
                // Looked up in the origin workbook, so the toggle row is matched against origin
                // row numbers.
                ValuationToggleCell = originWorksheet.LanvoraWorkbook.Workbook.GetRangeByName(ValuationToggleName);
            }
        }

        /// <summary>
        /// Records customer changes to a row to a CustomDiff
        /// </summary>
        /// <param name="modifiedWorkingRow">The modified working row</param>
        /// <param name="originWorkingRow">The original working row</param>
        /// <param name="rowName">Row identifier</param>
        /// <param name="worksheetName">The worksheet name</param>
        /// <param name="periodsToDiff">The columns of period headers to diff</param>
        /// <returns>Returns the row modification</returns>
        public RowModification? RecordCustomChanges(IRange modifiedWorkingRow, IRange originWorkingRow, string rowName, string worksheetName, List<ColumnToDiff> periodsToDiff)
        {
            // Compared by origin row number, because the modified row may sit at a different row.
            bool isToggleCellRow = ValuationToggleCell != null && originWorkingRow.Row == ValuationToggleCell.Row;
            // Maps the origin and modified cells to periods
            Dictionary<Column, IRange> MappedModifiedCells = MapCellsToPeriod(modifiedWorkingRow.GetCells(), ModWorkbook.GetColumnManagerByWorksheet(worksheetName));

            Dictionary<Column, IRange> MappedOriginCells = MapCellsToPeriod(originWorkingRow.GetCells(), OrigWorkbook.GetColumnManagerByWorksheet(worksheetName));

            // Stored on the instance for GetRowMods, so one RowDiffer must not diff two rows at
            // the same time.
            RowDiffProperties = new RowDiffProperties(rowName, MappedModifiedCells, MappedOriginCells);

            Dictionary<Column, Constructs.CellModifications.CellDiff> RowCellDiffs = GetRowMods(periodsToDiff, isToggleCellRow);

            // Always returns a value. A row with no differing cells gives an empty Modifications.
            return new RowModification(rowName, RowCellDiffs, MappedModifiedCells);
        }

        /// <summary>
        /// Loops through cell column headers diffing them
        /// </summary>
        /// <param name="columnHeadersToDiff">The column headers to diff</param>
        /// <returns>Returns a dictionary containing a mapping of columns to modifications</returns>
        private Dictionary<Column, Constructs.CellModifications.CellDiff> GetRowMods(List<ColumnToDiff> columnHeadersToDiff, bool isToggleCellRow)
        {
            var RowCellDiffs = new Dictionary<Column, Constructs.CellModifications.CellDiff>();
            foreach (var columnHeaderToDiff in columnHeadersToDiff)
            {
                // On the toggle row the ColumnB column is skipped, so the toggle's own value is
                // never reported as a change.
                if ((!isToggleCellRow) || (!columnHeaderToDiff.Column.Identifier.Equals("ColumnB")))
                {
                    // Null means this column has nothing to record.
                    var cellDiff = CellDiffer.DiffCells(columnHeaderToDiff.Column, RowDiffProperties);
                    if (cellDiff != null)
                    {
                        // Add throws if a column appears twice in the list.
                        RowCellDiffs.Add(cellDiff.Column, cellDiff);
                    }
                }
            }
         
            return RowCellDiffs;
        }

        /// <summary>
        /// Maps the row cells to their corresponding periods
        /// </summary>
        /// <param name="cells">Cells to map to periods</param>
        /// <returns>A dictionary of mapped cells</returns>
        private Dictionary<Column, IRange> MapCellsToPeriod(IEnumerable<IRange> cells, ColumnManager columnManager)
        {
            var mapCellsToPeriod = new Dictionary<Column, IRange>();
            // Maps row cells to a dictionary by column
            foreach (var cell in cells)
            {
                var columnNumber = columnManager.GetColumnByColumnNumber(cell.Column);

                // ColumnHeaders will be empty for certain tables
                // Since columns that don't contain period headers are not row modifications
                // We can skip the mapping process and return our empty result
                if (columnNumber != null)
                {
                    // Add throws if two cells map to the same column.
                    mapCellsToPeriod.Add(columnNumber, cell);
                }
            }

            return mapCellsToPeriod;
        }
    }
}
