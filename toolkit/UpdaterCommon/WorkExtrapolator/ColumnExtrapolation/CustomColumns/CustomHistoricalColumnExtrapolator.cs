/*
 * Brings columns that exist only in the custom workbook into the result workbook. For period
 * columns, it inserts added historical annuals and subyears and copies their header cells from the
 * custom sheet, deferring header formulas. After syncing periods, it queues a resolution per added
 * period for every company-named historical row. For non-period columns, it inserts each one after
 * its anchor column, except added columns lying between the last quarter and the next annual in an
 * annual-grouped custom workbook. It then queues resolutions that copy the custom cells. Columns
 * are inserted immediately, while cell values are only queued as resolutions.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace UpdaterCommon.WorkExtrapolator.ColumnExtrapolation.CustomColumns
{
    public class CustomHistoricalColumnExtrapolator : CustomColumnExtrap
    {
        /// <summary>
        /// Taken from NewPeriods in the constructor. These are the insertion anchors, and they are
        /// the source periods for rows that only the new workbook has.
        /// </summary>
        private Period leastRecentPeriod;
        private Period leastRecentAnnual;
        private Period leastRecentSubyear;
        /// <summary>
        /// Added custom columns carry identifiers of the form AddedColumn_N; the number after the
        /// underscore is parsed when remapping columns.
        /// </summary>
        private readonly string addedColumnPrefix = "AddedColumn_";
        private Dictionary<string, IEnumerable<Period>> CustomAddedHistoricalAnnuals { get; } = new Dictionary<string, IEnumerable<Period>>();
        private Dictionary<string, IEnumerable<Period>> CustomAddedHistoricalSubyears { get; } = new Dictionary<string, IEnumerable<Period>>();
        /// <summary>
        /// Header formulas are collected here and converted by AddFormulas only after
        /// SyncWorksheetPeriods has registered the inserted columns.
        /// </summary>
        private List<FormulaToConvert> FormulasToConvert { get; } = new List<FormulaToConvert>();
        /// <summary>
        /// Reassigned for each worksheet in turn. The per-worksheet copies in
        /// columnsBetweenQsAndFYsByWorksheet let ExtrapolateNonPeriodCells restore the right list
        /// later.
        /// </summary>
        private List<int> columnsBetweenQsAndFYsInAnnualGrouped = new List<int>();
        private Dictionary<string, List<int>> columnsBetweenQsAndFYsByWorksheet = new Dictionary<string, List<int>>();
        public CustomHistoricalColumnExtrapolator(UpdaterWorkbookContainer workbookContainer,
                                                  ConflictCellsHelper conflictCellsHelper,
                                                  Updater.Constructs.Resolutions resolutions,
                                                  PeriodCollectionsHelper periodCollectionsHelper,
                                                  CustomWorkbookDetectedChanges customChanges,
                                                  bool preserveDrivers)
            : base(workbookContainer, conflictCellsHelper, resolutions, periodCollectionsHelper, customChanges, preserveDrivers)
        {
            leastRecentPeriod = PeriodCollectionsHelper.NewPeriods.First();
            // First with a predicate throws if NewPeriods has no annual period or no subyear
            // period, so both kinds must be present.
            leastRecentAnnual = PeriodCollectionsHelper.NewPeriods.First(p => p.IsAnnual);
            leastRecentSubyear = PeriodCollectionsHelper.NewPeriods.First(p => !p.IsAnnual);

            foreach (string worksheetName in customChanges.StandardWorksheetsDiffed)
            {
                CustomAddedHistoricalSubyears.Add(worksheetName, CustomChanges.WorksheetDetectedChanges[worksheetName].AddedCustomOnlySubyearHistoricalColumns.Keys);
                // Only annuals earlier than the new workbook's earliest annual count as
                // historical, while every custom-only subyear key is taken. The Where is lazy and
                // is evaluated each time the sequence is enumerated.
                CustomAddedHistoricalAnnuals.Add(worksheetName, CustomChanges.WorksheetDetectedChanges[worksheetName].AddedAnnualColumns.Keys.Where(p => p < leastRecentAnnual));
            }
        }

        /// <summary>
        /// The order matters: columns must be inserted and periods synced before
        /// ExtrapolatePeriodRows can look up result cells by the added periods.
        /// </summary>
        public void AddCustomPeriodColumns(RowNamesMapper rowNamesMapper)
        {
            AddCustomHistoricalAnnuals();
            AddCustomHistorialSubyears();
            ExtrapolatePeriodRows(rowNamesMapper);
        }

        public void AddNonPeriodCustomColumns(RowNamesMapper rowNamesMapper)
        {
            foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                var resultStandardWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);
                columnsBetweenQsAndFYsInAnnualGrouped = new List<int>();

                if (WorkbookContainer.CustomWorkbook.IsAnnualGrouped)
                {
                    var customWorksheet = WorkbookContainer.CustomWorkbook.GetStandardWorksheet(worksheetName);

                    List<Period> periods = customWorksheet.ColumnManager.PeriodHeaders.Keys.ToList();
                    var lastQuarter = periods.Last(p => !p.IsAnnual);
                    int lastQuarterColumn = customWorksheet.ColumnManager.GetHeaderCellByPeriod(lastQuarter).Column;
                    // Throws if no annual column lies to the right of the last quarter.
                    var first_FY_AfterLastQ = periods.First(p => p.IsAnnual && (customWorksheet.ColumnManager.GetHeaderCellByPeriod(p).Column > lastQuarterColumn) == true);
                    int first_FY_AfterLastQ_column = customWorksheet.ColumnManager.GetHeaderCellByPeriod(first_FY_AfterLastQ).Column;

                    foreach (var col in customWorksheet.ColumnManager.ColumnHeaders.Where(c => c.Key.Identifier.StartsWith(addedColumnPrefix) == true))
                    {
                        // Example: last quarter at column 20 and first later annual at column 24,
                        // so added columns at 21 and 22 are collected and 24 is not.
                        if (col.Value.Column > lastQuarterColumn && col.Value.Column < first_FY_AfterLastQ_column)
                        {
                            columnsBetweenQsAndFYsInAnnualGrouped.Add(col.Value.Column);
                        }
                    }
                }

                columnsBetweenQsAndFYsByWorksheet[worksheetName] = columnsBetweenQsAndFYsInAnnualGrouped;
                var resultColumnManager = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                foreach (var columnToAdd in CustomChanges.WorksheetDetectedChanges[worksheetName].AddedCustomColumns.Where(c => !columnsBetweenQsAndFYsInAnnualGrouped.Contains(c.Value.Item1.Column)))
                {
                    // The anchor is the result column whose identifier matches the custom column
                    // that the added one follows, and the new column goes right after it.
                    int columnToAddAfter = resultColumnManager.ColumnHeaders.FirstOrDefault(c => c.Key.Identifier == columnToAdd.Value.Item2.Identifier).Value.Column;
                    resultStandardWorksheet.Worksheet.InsertColumn(columnToAddAfter + 1);

                    // Reloaded after each insert so the next anchor lookup sees the shifted column
                    // positions.
                    resultColumnManager.Reload();
                }

            }
            // Runs once, after every worksheet's columns are in place, because it resolves result
            // cells by column.
            ExtrapolateNonPeriodCells(rowNamesMapper);
        }

        private void ExtrapolatePeriodRows(RowNamesMapper rowNamesMapper)
        {
            foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                if (ResultWorkbook.HasWorksheet(worksheetName))
                {
                    // Union also removes duplicate periods, so each added period is handled once
                    // per row.
                    IEnumerable<Period> customAddedHistoricalPeriods = CustomAddedHistoricalAnnuals[worksheetName].Union(CustomAddedHistoricalSubyears[worksheetName]);

                    if (customAddedHistoricalPeriods != null && customAddedHistoricalPeriods.Count() > 0)
                    {
                        var resultStandardWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);

                        foreach (IRange row in resultStandardWorksheet.GetHistoricalWorkingRange().EnumerableRows)
                        {
                            string rowName = resultStandardWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
                            if (!string.IsNullOrEmpty(rowName))
                            {
                                // The result row name is mapped to its common name where a mapping
                                // exists; otherwise the result name itself is used for lookups in
                                // the other workbooks.
                                HandleRow(rowNamesMapper.GetCommonRowNameByResultName(rowName) ?? rowName, customAddedHistoricalPeriods);
                            }
                        }
                    }
                }
            }
        }

        private void AddCustomHistoricalAnnuals()
        {
            if (CustomAddedHistoricalAnnuals != null)
            {
                foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
                {
                    // In an annual-grouped custom workbook, added annuals go before the earliest
                    // annual; otherwise they go before the earliest period overall.
                    IRange insertLocation = CustomWorkbook.IsAnnualGrouped ? ResultWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders[leastRecentAnnual] : ResultWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders[leastRecentPeriod];
                    int startColumn = insertLocation.Column;
                    int periodHeaderRow = insertLocation.Row;
                    IWorksheet resultWorksheet = insertLocation.Worksheet;

                    foreach (Period addedPeriod in CustomAddedHistoricalAnnuals[worksheetName])
                    {
                        resultWorksheet.InsertColumn(startColumn);
                        ExtrapolateHeaderCellsForNewColumn(resultWorksheet, startColumn, periodHeaderRow, addedPeriod);
                        // Inserting at the anchor shifts it right, and incrementing keeps the
                        // order. Example: anchor at column 10 with two annuals puts the first at
                        // 10 and the second at 11, both left of the anchor, now at 12.
                        startColumn++;
                    }
                    // Syncing registers the new columns as periods, and the queued header formulas
                    // are converted only after that.
                    ResultWorkbook.SyncWorksheetPeriods(worksheetName);
                    AddFormulas();
                }
            }
        }

        private void AddCustomHistorialSubyears()
        {
            if (CustomAddedHistoricalSubyears != null)
            {
                foreach (string worksheetName in CustomChanges.StandardWorksheetsDiffed)
                {
                    ColumnManager resultColumnManager = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                    StandardWorksheet resultWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);
                    int periodHeaderRow = resultWorksheet.GetCommonColumnHeaderRange().Row;

                    foreach (Period addedSubyear in CustomAddedHistoricalSubyears[worksheetName])
                    {
                        // Annual-grouped workbooks put each subyear before the earliest subyear
                        // column. Otherwise it goes before the first result period later than it,
                        // and First throws if no later period exists.
                        int insertAt = CustomWorkbook.IsAnnualGrouped ? ResultWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders[leastRecentSubyear].Column : resultColumnManager.PeriodHeaders.First(p => p.Key > addedSubyear).Value.Column;
                        resultWorksheet.Worksheet.InsertColumn(insertAt);
                        ExtrapolateHeaderCellsForNewColumn(resultWorksheet.Worksheet, insertAt, periodHeaderRow, addedSubyear);
                    }
                    ResultWorkbook.SyncWorksheetPeriods(worksheetName);
                    AddFormulas();
                }
            }
        }

        private void HandleRow(string sharedRowName, IEnumerable<Period> customAddedHistoricalPeriods)
        {
            // A row named in the new workbook but absent from the custom one takes its values from
            // the new workbook. Any other row takes them from the custom workbook at the same
            // period.
            if (NewWorkbook.NamesManager.NamedRangeExists(sharedRowName) && !CustomWorkbook.NamesManager.NamedRangeExists(sharedRowName))
            {
                HandleLanvoraAddedRow(sharedRowName, customAddedHistoricalPeriods);
            }
            else
            {
                HandleCustomOrExistingRow(sharedRowName, customAddedHistoricalPeriods);
            }
        }

        private void HandleLanvoraAddedRow(string rowName, IEnumerable<Period> customAddedHistoricalPeriods)
        {
            foreach (Period period in customAddedHistoricalPeriods)
            {
                ResultIndexedCell originalIndexedCell = ResultWorkbook.GetIndexedCell(rowName, period);
                // The new workbook has no column for the added historical period, so the earliest
                // period of the same kind stands in. For example, an added annual reads the new
                // workbook's earliest annual.
                Period newWorkbookPeriod = period.IsAnnual ? leastRecentAnnual : leastRecentSubyear;
                NewIndexedCell newIndexedCell = NewWorkbook.GetIndexedCell(rowName, newWorkbookPeriod);
                Resolutions.Add(Resolutions.ResolutionFactory.Create(originalIndexedCell,
                                                                     originalIndexedCell,
                                                                     null,
                                                                     null,
                                                                     newIndexedCell,
                                                                     newIndexedCell,
                                                                     null,
                                                                     null,
                                                                     false,
                                                                     true,
                                                                     null));
            }
        }

        private void HandleCustomOrExistingRow(string rowName, IEnumerable<Period> customAddedHistoricalSubyears)
        {
            foreach (Period period in customAddedHistoricalSubyears)
            {
                CustomIndexedCell customIndexedCell = CustomWorkbook.GetIndexedCell(rowName, period);
                Resolutions.Add(Resolutions.ResolutionFactory.Create(ResultWorkbook.GetIndexedCell(rowName, period),
                                                                     customIndexedCell,
                                                                     null,
                                                                     customIndexedCell,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     false,
                                                                     false,
                                                                     null));
            }
        }

        private void ExtrapolateHeaderData(IRange sourceCell,
                                           IRange resultCell,
                                           Period addedPeriod,
                                           int periodHeaderRow)
        {
            // Formatting and comments are copied first, so they apply even when the value is set
            // by one of the branches below.
            CellCommentHandler.DuplicateFormattingAndComments(resultCell, sourceCell, false);

            // The period header row gets the added period's label rather than the custom cell's
            // content.
            if (resultCell.Row == periodHeaderRow)
            {
                resultCell.Value = addedPeriod.ToString();
                return;
            }

            if (sourceCell.HasFormula)
            {
                // Formulas are not copied as text; they are queued for conversion against the
                // result workbook once periods are synced.
                FormulasToConvert.Add(new FormulaToConvert(resultCell, sourceCell, CustomWorkbook, ResultWorkbook));
                return;
            }

            resultCell.Value = sourceCell.Value;
        }

        private void ExtrapolateHeaderCellsForNewColumn(IWorksheet resultWorksheet, int newColumn, int periodHeaderRow, Period newPeriod)
        {
            // Each header cell is read from the custom sheet of the same name at the same row;
            // GetRowCell(5) supplies the source column.
            var customWorksheet = CustomWorkbook.GetStandardWorksheet(resultWorksheet.Name)?.Worksheet;

            // Covers every row from 1 down to the period header row in the new column.
            foreach (IRange resultHeaderCell in resultWorksheet.GetRange(1, newColumn, periodHeaderRow, newColumn).GetCells())
            {
                ExtrapolateHeaderData(customWorksheet.GetCell(resultHeaderCell.Row, newPeriod.GetRowCell(5).Column),
                                      resultHeaderCell,
                                      newPeriod,
                                      periodHeaderRow);
            }
        }

        private void ExtrapolateNonPeriodCells(RowNamesMapper rowNamesMapper)
        {
            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                // Restores the skip list recorded for this worksheet by AddNonPeriodCustomColumns,
                // or uses an empty list if none was recorded.
                columnsBetweenQsAndFYsInAnnualGrouped = columnsBetweenQsAndFYsByWorksheet.TryGetValue(worksheetName, out var worksheetColumns) ? worksheetColumns : new List<int>();
                // This is 0 when nothing was skipped, and the remapping below then does not apply.
                var lastColumnsStartIndex = columnsBetweenQsAndFYsInAnnualGrouped.LastOrDefault();
                var resultStandardWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);

                if (resultStandardWorksheet != null)
                {
                    var workingWorksheetRange = resultStandardWorksheet.GetEntireWorkingRange(true);
                    // Scans from A1 to the last row and column of the working range, so rows above
                    // that range are also checked for names.
                    int lastRow = workingWorksheetRange.EnumerableRows.LastOrDefault().Row;
                    int lastColumn = workingWorksheetRange.EnumerableColumns.LastOrDefault().Column;

                    foreach (var row in resultStandardWorksheet.Worksheet.GetRange(1, 1, lastRow, lastColumn).EnumerableRows)
                    {
                        var nonPeriodRow = ResultWorkbook.NamesManager.WorksheetNamesManagers[worksheetName].GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;

                        if (!string.IsNullOrEmpty(nonPeriodRow))
                        {
                            var rowName = rowNamesMapper.GetCommonRowNameByResultName(nonPeriodRow) ?? nonPeriodRow;
                            if (CustomWorkbook.NamesManager.NamedRangeExists(rowName))
                            {
                                foreach (var colToCopy in CustomChanges.WorksheetDetectedChanges[worksheetName].AddedCustomColumns.Where(c => !columnsBetweenQsAndFYsInAnnualGrouped.Contains(c.Value.Item1.Column)))
                                {
                                    CustomIndexedCell customIndexedCell = CustomWorkbook.GetIndexedCell(rowName, colToCopy.Key);

                                    Column column = colToCopy.Key;

                                    // Added columns to the right of the skipped ones are
                                    // renumbered in the result. Example: with two skipped columns,
                                    // AddedColumn_5 maps to AddedColumn_4, because 5 - 2 + 1 = 4.
                                    if (columnsBetweenQsAndFYsInAnnualGrouped != null && columnsBetweenQsAndFYsInAnnualGrouped.Count > 0 && colToCopy.Value.Item1.Column > lastColumnsStartIndex)
                                    {
                                        var colToCopyIndex = int.Parse(colToCopy.Key.Identifier.Split('_')[1]);
                                        var modifiedIdentifier = addedColumnPrefix + (colToCopyIndex - columnsBetweenQsAndFYsInAnnualGrouped.Count() + 1).ToString();
                                        column = resultStandardWorksheet.ColumnManager.ColumnHeaders.FirstOrDefault(c => c.Key.Identifier == modifiedIdentifier).Key;
                                    }

                                    // The result cell is addressed by the result row name, while
                                    // the custom cell used the mapped common name.
                                    ResultIndexedCell resultIndexedCell = ResultWorkbook.GetIndexedCell(new CellIndex(nonPeriodRow, column));
                                    Resolutions.Add(Resolutions.ResolutionFactory.Create(resultIndexedCell,
                                        customIndexedCell,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        false,
                                        false,
                                        null));
                                }
                            }
                        }
                    }
                }
            }
        }

        private void AddFormulas()
        {
            // Converts every queued header formula in the order it was queued.
            foreach (FormulaToConvert formula in FormulasToConvert)
            {
                formula.Convert();
            }
        }
    }
}
