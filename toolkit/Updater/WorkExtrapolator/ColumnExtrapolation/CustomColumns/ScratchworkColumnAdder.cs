/*
 * Copies scratchwork-column cells from the custom workbook into the result workbook by queuing one
 * cell resolution per matching row and column. The constructor picks the custom model's
 * scratchwork column headers and pools every scratchwork cell that the diff found on the diffed
 * worksheets. ExtrapolateAllRows then walks each result worksheet row, turns its row name into a
 * common row name and hands it to HandleRow. HandleRow matches pooled cells by row name and column
 * identifier, and BuildCellResolution turns each match into a resolution. Resolutions are only
 * added to the shared Resolutions collection, never applied here.
 */
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using Updater.CellResolutions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using Updater.Utilities;
using WorkbookDiffer.Constructs.Mods;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns
{
    public class ScratchworkColumnAdder
    {
        private CustomWorkbookDetectedChanges CustomChanges { get; }
        public List<Column> ScratchworkColumns { get; } = new List<Column>();
        private List<ScratchworkCell> ScratchworkCells { get; } = new List<ScratchworkCell>();
        private CustomUpdaterWorkbook CustomWorkbook { get; }
        private ResultUpdaterWorkbook ResultWorkbook { get; }
        private Resolutions Resolutions { get; }

        public ScratchworkColumnAdder(UpdaterWorkbookContainer workbookContainer, Resolutions resolutions, CustomWorkbookDetectedChanges customChanges)
        {
            CustomChanges = customChanges;
            ResultWorkbook = workbookContainer.ResultWorkbook;
            CustomWorkbook = workbookContainer.CustomWorkbook;
            Resolutions = resolutions;
            var customModel = (StandardWorksheet)CustomWorkbook.Model;
            // Keeps every column header whose ToString contains the literal "ScratchworkColumn";
            // this list replaces the empty one from the initializer.
            ScratchworkColumns = customModel.ColumnManager.ColumnHeaders.Keys.Where(k => k.ToString().Contains("ScratchworkColumn")).ToList();

            // Cells from all diffed worksheets go into one pool, so the lookup in HandleRow is not
            // limited to one sheet and takes the first cell that matches.
            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                foreach (var cells in CustomChanges.WorksheetDetectedChanges[worksheetName]
                        .ScratchworkColumns.Values.ToList())
                {
                    ScratchworkCells.AddRange(cells);
                }
            }
        }
        public void ExtrapolateAllRows(RowNamesMapper rowNamesMapper)
        {
            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                // Skipped by exact name, so this worksheet never gets scratchwork resolutions.
                if (worksheetName == "Summary Page")
                {
                    continue;
                }
                var resultWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);
                if (resultWorksheet == null)
                {
                    continue;
                }
                // The rows visited run from row 1 and column 1 to the last row and column of the
                // working range. For example, a working range over rows 5–40 still yields rows
                // 1–40 here.
                var range = resultWorksheet.GetEntireWorkingRange(true);
                var lastRowIndex = range.EnumerableRows.LastOrDefault().Row;
                var lastColIndex = range.EnumerableColumns.LastOrDefault().Column;
                var rangeRows = resultWorksheet.Worksheet.GetRange(1, 1, lastRowIndex, lastColIndex);
                foreach (var row in rangeRows.EnumerableRows)
                {
                    // The null-conditional chain yields null for rows that have no
                    // company-specific name, and those rows are skipped.
                    var resultName = ResultWorkbook.NamesManager.WorksheetNamesManagers[worksheetName].GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
                    if (string.IsNullOrEmpty(resultName))
                    {
                        continue;
                    }
                    // if map doesn't exist, the name should already be common
                    var commonRowName = rowNamesMapper.GetCommonRowNameByResultName(resultName) ?? resultName;

                    // The custom workbook must hold this name as a named range, because
                    // BuildCellResolution looks up the custom cell by row name.
                    if (!CustomWorkbook.NamesManager.NamedRangeExists(commonRowName))
                    {
                        continue;
                    }
                    HandleRow(commonRowName, worksheetName);
                }
            }
        }
        private void HandleRow(string rowName, string worksheetName)
        {
            // Only this worksheet's scratchwork column identifiers are tried, though the cells
            // come from the shared pool.
            var columnIdentifiers = CustomChanges.WorksheetDetectedChanges[worksheetName]
                .ScratchworkColumns
                .Keys.ToList();

            foreach (var columnIdentifier in columnIdentifiers)
            {
                var scratchwork = ScratchworkCells
                    .FirstOrDefault(scratchCell => scratchCell.RowName == rowName && scratchCell.Column.Identifier == columnIdentifier);

                // Skips when no pooled cell matches this row and column, or when the match has no
                // Column.
                if (scratchwork?.Column == null)
                {
                    continue;
                }
                Resolutions.Add(BuildCellResolution(rowName, scratchwork));
            }
        }
        /// <summary>
        /// Builds a resolution with the result cell at this row and scratchwork column as target
        /// and the same cell in the custom workbook as source; every other argument is null or
        /// false.
        /// </summary>
        private CellResolution BuildCellResolution(string rowName, ScratchworkCell scratchwork)
        {
            var customTarget = CustomWorkbook.GetIndexedCell(rowName, scratchwork.Column);
            var resultTarget = ResultWorkbook.GetIndexedCell(new WorkbookDiffer.Constructs.CellIndex(rowName, scratchwork.Column));

            return Resolutions.ResolutionFactory.Create(
                    resultTarget,
                    customTarget,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    false,
                    false
                );
        }
    }
}
