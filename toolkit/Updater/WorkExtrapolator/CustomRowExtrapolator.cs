/*
 * Copies rows added in a custom workbook into the result workbook. For each diffed sheet,
 * Extrapolate groups the added row names behind an anchor name already present in the result,
 * inserts one new row per name below that anchor, and gives each row the same workbook-scoped name
 * in both workbooks. Title and period cells of every inserted row then produce resolutions, and
 * cells in outdated periods are also gathered in OutdatedCells. First-title-cell pairs collected
 * during insertion are used afterwards to copy row grouping.
 */
using System.Collections.Generic;
using Updater.Constructs.UpdaterWorkbooks;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Constructs;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.Mods;
using Updater.Utilities;
using QuavaNix.ColumnManagement;
using XlInterface;
using System.Linq;

namespace Updater.WorkExtrapolator
{
    public class CustomRowExtrapolator
    {
        /// <summary>
        /// Result cells whose period is listed as outdated in the detected changes, filled during
        /// Extrapolate for the caller to read.
        /// </summary>
        public List<OutdatedCell> OutdatedCells { get; } = new List<OutdatedCell>();

        private const int FirstTitleColumn = 1;

        private readonly UpdaterWorkbookContainer workbookContainer;
        private readonly CustomWorkbookDetectedChanges customChanges;
        private readonly Resolutions resolutions;
        /// <summary>
        /// Source and target first-title cells of each inserted row; the list is never cleared, so
        /// MatchRowGroupings applies pairs from earlier worksheets again on later ones.
        /// </summary>
        private readonly List<FirstTitleCells> firstTitleCells = new List<FirstTitleCells>();

        public CustomRowExtrapolator(UpdaterWorkbookContainer workbookContainer, CustomWorkbookDetectedChanges customChanges, Resolutions resolutions)
        {
            this.workbookContainer = workbookContainer;
            this.customChanges = customChanges;
            this.resolutions = resolutions;
        }

        public void Extrapolate()
        {
            foreach (var sheetName in customChanges.StandardWorksheetsDiffed)
            {
                var sortedAddedRows = GetSortedAddedRows(sheetName);
                var sourceStandardWorksheet = workbookContainer.CustomWorkbook.GetStandardWorksheet(sheetName);
                var resultStandardWorksheet = workbookContainer.ResultWorkbook.GetStandardWorksheet(sheetName);

                // Sheets missing from either workbook are skipped entirely.
                if (sourceStandardWorksheet != null && resultStandardWorksheet != null)
                {
                    foreach (var nameObject in sortedAddedRows)
                    {
                        // The first name of each group fixes the insertion row and the worksheet
                        // inserted into, which is the one holding that name.
                        var (rowNumber, anchorStandardWorksheet) = GetAnchorRowNumber(nameObject.Value.First());

                        // Row i is inserted below row rowNumber + i, so with an anchor at row 10
                        // the group's rows land at 11, 12 and so on in their listed order.
                        for (var i = 0; i < nameObject.Value.Count; i++)
                        {
                            var newRow = anchorStandardWorksheet.Worksheet.GetCell(i + rowNumber, FirstTitleColumn).EntireRow;
                            AddCustomRow(sourceStandardWorksheet, anchorStandardWorksheet, newRow, customChanges.WorksheetDetectedChanges[sheetName].AddedRows[nameObject.Value[i]]);
                        }
                    }
                    // Grouping and name sync run once per sheet, after all its rows are in place.
                    MatchRowGroupings();
                    workbookContainer.ResultWorkbook.SyncNames();
                }

            }
        }

        /// <summary>
        /// The name is created on the row first so it can be fetched and registered with the names
        /// manager, then names are synced.
        /// </summary>
        internal void AddNameToNewRow(IRange newRow, AddedRowMod customRowMod)
        {
            newRow.EntireRow.AddNameToWorkbookScope(customRowMod.RowName, false);
            var updaterName = workbookContainer.ResultWorkbook.Workbook.GetNamedItem(customRowMod.RowName);
            workbookContainer.ResultWorkbook.NamesManager.AddName(updaterName);
            workbookContainer.ResultWorkbook.SyncNames();
        }

        internal void AddNameToCustomRow(AddedRowMod customRow)
        {
            // The custom row's top and bottom borders are removed before it is named.
            customRow.RowObject.OldRow.RemoveBorders(BorderIndex.BottomEdge, BorderIndex.TopEdge);
            customRow.RowObject.OldRow.AddNameToWorkbookScope(customRow.RowName, false);
            var updaterName = workbookContainer.CustomWorkbook.Workbook.GetNamedItem(customRow.RowName);

            // A name already known to the names manager is not registered again.
            if (!workbookContainer.CustomWorkbook.NamesManager.CheckNameExists(customRow.RowName))
            {
                workbookContainer.CustomWorkbook.NamesManager.AddName(updaterName);
            }
        }

        internal void HandleMigratingWorkingRange(StandardWorksheet customStandardWorksheet,
            StandardWorksheet resultStandardWorksheet, IRange sourceCell, string rowName,
            Dictionary<int, IRange> targetRowDict)
        {
            // Only cells under a period column in the custom sheet are migrated; others are
            // ignored.
            if (customStandardWorksheet?.ColumnManager.GetPeriodByColumnNumber(sourceCell.Column) is Period customPeriod)
            {
                var resultWorksheetPeriodColumn = resultStandardWorksheet?.ColumnManager.GetHeaderCellByPeriod(customPeriod);
                // The period must also exist in the result sheet and its column must fall inside
                // the new row's cells.
                if (resultWorksheetPeriodColumn != null && targetRowDict.ContainsKey(resultWorksheetPeriodColumn.Column))
                {
                    var targetCell = new IndexedCell(targetRowDict[resultWorksheetPeriodColumn.Column], rowName, customPeriod);
                    var resultIndexedCell = workbookContainer.ResultWorkbook.GetIndexedCell(targetCell);
                    
                    // A resolution is added unless the period is outdated and the source cell
                    // holds a formula or nothing; constant values in outdated periods are still
                    // carried over.
                    if (!customChanges.OutdatedPeriods.Contains(customPeriod) || (!sourceCell.HasFormula && sourceCell.Value != null))
                    {
                        var cellIndex = new CellIndex(rowName, customPeriod);
                        var customIndexedCell = workbookContainer.CustomWorkbook.GetIndexedCell(cellIndex);
                        resolutions.Add(resolutions.ResolutionFactory.Create(resultIndexedCell, customIndexedCell, null, workbookContainer.CustomWorkbook.GetIndexedCell(cellIndex)));
                    }
                    
                    // A constant in an outdated period therefore gives both a resolution and an
                    // outdated entry.
                    if (customChanges.OutdatedPeriods.Contains(customPeriod))
                    {
                        OutdatedCells.Add(new OutdatedCell(resultIndexedCell));
                    }

                    // Formatting and comments are copied whether or not a resolution was added.
                    CellCommentHandler.DuplicateFormattingAndComments(targetCell.Cell, sourceCell, false);
                }
            }
        }

        /// <summary>
        /// Names that exist in the result start a new group keyed by their range's string form;
        /// names that follow join it. Example: X (exists), a, b, Y (exists), c give groups [X, a,
        /// b] and [Y, c], ordered by key string, not row number.
        /// </summary>
        internal SortedDictionary<string, List<string>> GetSortedAddedRows(string worksheet)
        {
            var orderedRows = new List<KeyValuePair<string, List<string>>>();
            foreach (var addedRow in customChanges.WorksheetDetectedChanges[worksheet].AddedRows)
            {
                if (workbookContainer.ResultWorkbook.Workbook.CheckNameExists(addedRow.Key))
                {
                    var workbookRow = workbookContainer.ResultWorkbook.Workbook.GetRangeByName(addedRow.Key);
                    orderedRows.Add(new KeyValuePair<string, List<string>>(workbookRow.ToString(), new List<string>()));
                }
                orderedRows.Last().Value.Add(addedRow.Key);
            }

            return new SortedDictionary<string, List<string>>(orderedRows.ToDictionary(
                keyItem => keyItem.Key,
                valueItem => valueItem.Value));
        }

        private (int, StandardWorksheet) GetAnchorRowNumber(string anchorRowName)
        {
            var anchorRow = workbookContainer.ResultWorkbook.Workbook.GetRangeByName(anchorRowName);
            var updaterStandardWorksheet = workbookContainer.ResultWorkbook.GetStandardWorksheetByRange(anchorRow);
            var lastWorkingRow = updaterStandardWorksheet.GetLastWorkingRow();
            // offset of 1 to get to the bottom of the working range
            var alternateRowNumber = lastWorkingRow.Row - 1;
    
            // Example: with the last working row at 50, an anchor at row 10 gives 10, while an
            // anchor at row 50 or below gives 49, so the insert below it still lands inside the
            // working range.
            var anchorRowNumber = anchorRow != null && anchorRow.Row < lastWorkingRow.Row
                ? anchorRow.Row
                : alternateRowNumber;
                
            return (anchorRowNumber, updaterStandardWorksheet);
        }

        private void AddCustomRow(StandardWorksheet customStandardWorksheet, StandardWorksheet resultStandardWorksheet, IRange lastLanvoraRow, AddedRowMod customRowMod)
        {
            // The new row goes directly under the given row, and the custom row is named before
            // the result row.
            lastLanvoraRow.Worksheet.InsertRow(lastLanvoraRow.Row + 1);
            var newRow = lastLanvoraRow.ChangeRows(lastLanvoraRow.Row + 1);

            AddNameToCustomRow(customRowMod);
            AddNameToNewRow(newRow, customRowMod);
            ExtrapolateRowData(customStandardWorksheet, resultStandardWorksheet, newRow, customRowMod);
        }


        private void ExtrapolateRowData(StandardWorksheet customStandardWorksheet, StandardWorksheet resultStandardWorksheet, IRange newRow, AddedRowMod customRowMod)
        {
            // The final period column of each sheet bounds the cells read from the custom row and
            // the target cells available in the new row.
            var oldWorkingFinalColumn = customStandardWorksheet.ColumnManager.PeriodHeaders.Last().Value.Column;
            var resultWorkingFinalColumn = resultStandardWorksheet.ColumnManager.PeriodHeaders.Last().Value.Column;

            var rowRange = newRow.ChangeColumns(FirstTitleColumn, resultWorkingFinalColumn).GetCells();
            // Target cells keyed by column number for direct lookup by source column or period
            // column.
            var targetDict = rowRange.ToDictionary(x => x.Column, x => x);

            foreach (var sourceCell in customRowMod.RowObject.OldRow.ChangeColumns(FirstTitleColumn, oldWorkingFinalColumn).GetCells())
            {
                // Columns left of the first working column are title cells; the rest go through
                // period mapping.
                if (sourceCell.Column < customStandardWorksheet.FirstWorkingColumnNumber)
                {
                    ExtrapolateTitleCellContent(customRowMod.RowName, sourceCell);
                    // Title cells are paired by the same column number in the new row.
                    if (sourceCell.Column == FirstTitleColumn && targetDict.ContainsKey(sourceCell.Column))
                    {
                        firstTitleCells.Add(new FirstTitleCells
                        {
                            SourceCell = sourceCell,
                            TargetCell = targetDict[sourceCell.Column]
                        });
                    }
                }
                else
                {
                    HandleMigratingWorkingRange(customStandardWorksheet, resultStandardWorksheet, sourceCell, customRowMod.RowName, targetDict);
                }
            }
        }

        private void ExtrapolateTitleCellContent(string rowName, IRange sourceCell)
        {
            var updaterColumnManager = workbookContainer.CustomWorkbook.GetStandardWorksheetByRange(sourceCell).ColumnManager;
            // One index built from the source title cell serves both the result side and the
            // custom side of the resolution.
            var cellIndex = new CellIndex(rowName, new Title(sourceCell, updaterColumnManager));

            resolutions.Add(resolutions.ResolutionFactory.Create(new Updater.Constructs.UpdaterIndexedCells.ResultIndexedCell(cellIndex, workbookContainer.ResultWorkbook),
                new Updater.Constructs.UpdaterIndexedCells.CustomIndexedCell(cellIndex, workbookContainer.CustomWorkbook)));
        }

        private void MatchRowGroupings()
        {
            foreach (var changes in firstTitleCells)
            {
                RangeFormatter.MatchRowGrouping(changes.SourceCell, changes.TargetCell);
            }
        }
    }

    /// <summary>
    /// Pairs a source first-title cell with the cell in the inserted row whose grouping should
    /// match it.
    /// </summary>
    internal struct FirstTitleCells
    {
        internal IRange SourceCell { get; set; }
        internal IRange TargetCell { get; set; }
    }
}
