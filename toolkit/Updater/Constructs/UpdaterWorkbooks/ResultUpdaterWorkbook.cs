/*
 * Turns a freshly built result workbook into the finished output of an update. The constructor
 * creates a new GUID and stores it as a defined name, replaces every period header with its plain
 * text, and reads how many subyears form a group. The diff and update steps then use the
 * indexed-cell lookups, row-name resolution and row-grouping methods to address cells in this
 * workbook. FinishingTouch runs at the end and copies settings, visibility, names, tab colours and
 * properties from the custom and new workbooks. It also turns the last annual and last subyear
 * headers back into year-deriving formulas, trims trailing Model rows, redraws MRQ and table
 * borders, recalculates, and only then reapplies the collapsed rows and column groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.NamesManagement;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Utilities;
using WorkbookDiffer.Constructs;
using XlInterface;
using ToolkitUtilities;
using Serilog;
using UpdaterCommon.Constructs;

namespace Updater.Constructs.UpdaterWorkbooks
{
    public class ResultUpdaterWorkbook : UpdaterWorkbook
    {
        /// <summary>
        /// {0} is replaced by the address of an earlier header cell, and the result is "FY" plus
        /// that header's last four characters plus one; a referenced header showing FY2025 gives
        /// FY2026.
        /// </summary>
        private const string RelativeFyPeriodFormula = "=CONCATENATE(\"FY\",RIGHT({0},4)+1)";
        /// <summary>
        /// Templates are picked by position in the sorted last period set, so their order must
        /// follow the sorted subyear order. Only entry 0 adds one to the year, because
        /// SetSubyearSetFormulas pairs it with the prior fiscal-year header, e.g. FY2025 -&gt;
        /// Q1-2026. Later entries reference the previous period of their own type, whose header
        /// already shows the target year.
        /// </summary>
        private readonly List<string> relativeQuarterSubyearFormulas = new List<string> { "=CONCATENATE(\"Q1\",\"-\",RIGHT({0},4)+1)", "=CONCATENATE(\"Q2\",\"-\",RIGHT({0},4))", "=CONCATENATE(\"Q3\",\"-\",RIGHT({0},4))", "=CONCATENATE(\"Q4\",\"-\",RIGHT({0},4))" };
        private readonly List<string> relativeHalfYearSubyearFormulas = new List<string> { "=CONCATENATE(\"H1\",\"-\",RIGHT({0},4)+1)", "=CONCATENATE(\"H2\",\"-\",RIGHT({0},4))" };
        /// <summary>
        /// In the hybrid order the H1 entry also adds one, because its referenced header is the
        /// previous half year, which belongs to the prior year.
        /// </summary>
        private readonly List<string> relativeHybridSubyearFormulas = new List<string> { "=CONCATENATE(\"Q1\",\"-\",RIGHT({0},4)+1)", "=CONCATENATE(\"Q2\",\"-\",RIGHT({0},4))", "=CONCATENATE(\"H1\",\"-\",RIGHT({0},4)+1)", "=CONCATENATE(\"Q3\",\"-\",RIGHT({0},4))", "=CONCATENATE(\"Q4\",\"-\",RIGHT({0},4))", "=CONCATENATE(\"H2\",\"-\",RIGHT({0},4))" };
        /// <summary>
        /// Substring searched for in Drivers row identifiers by HandleConsensusEstimatesSection to
        /// find the consensus rows that get linked to the Model.
        /// </summary>
        private const string ConsensusEstimatesString = "_ConsensusEstimates";
        public Guid UpdateGuid { get; }
        public int SubyearsInGroup { get; }
        public bool IssueInvalidChartSeriesWarning { get; set; } = false;
        public HashSet<string> InvalidChartSeriesWorksheetNames { get; set; } = new HashSet<string>();

        /// <summary>
        /// Named tables whose name is redefined to end at the Model's last header column by
        /// FixOutOfWorkingRangeTableFormatting; names missing from the workbook are skipped there.
        /// </summary>
        private List<string> TablesToExtrapolate { get; } =
        new List<string> { "tb_ConsensusEstimate", "tb_StockPrice", "tb_Guidance_Q", "tb_Guidance_FY"};

        protected override bool MightChange => true;
        
        /// <summary>
        /// The GUID must be assigned before AddUpdateGuidDefinedName, which writes it into the
        /// AA.UpdateGuid name. Headers become plain text before any later step puts formulas back
        /// into some of them.
        /// </summary>
        public ResultUpdaterWorkbook(LanvoraWorkbook newWorkbook) : base(newWorkbook)
        {
            UpdateGuid = Guid.NewGuid();
            HardcodeAllPeriodHeaders();
            AddUpdateGuidDefinedName();
            
            WorkbookType = WorkbookType.Result;
            SubyearsInGroup = PeriodGroupingUtilities.GetSubyearsInGroup(Model.ColumnManager.PeriodLayout);
        }

        /// <summary>
        /// Final pass after the update. Formatting, trimming and header formulas come before the
        /// single recalculation, and the collapses and column groups are applied only afterwards.
        /// Values read from customWorkbook (row height, iteration setting, data source name, tab
        /// colours, properties) overwrite this workbook's own values.
        /// </summary>
        public void FinishingTouch(List<string> collapsedRows, Dictionary<string, List<int>> columnGroupings,
        IEnumerable<string> worksheetsToDiff, CustomUpdaterWorkbook customWorkbook,
        NewUpdaterWorkbook newWorkbook)
        {
            // The consensus links and the copied row height of the first Drivers row apply only
            // when Drivers took part in the diff.
            if (worksheetsToDiff.Contains("Drivers"))
            {
                HandleConsensusEstimatesSection();
                Drivers.Worksheet.GetCell(1, 1).RowHeight = customWorkbook.Drivers.Worksheet.GetCell(1, 1).RowHeight;
            }
            HardcodeNetSharePrice(customWorkbook);
            SetLastFyPeriodFormula(worksheetsToDiff);
            SetLastFullPeriodSetHeaderFormulas(worksheetsToDiff);
            FixOutOfWorkingRangeTableFormatting(newWorkbook);
            HideWorksheetsInResultWorkbook(customWorkbook);
            TrimUpdatedWorkbook();
            FormatModelMrqBorder(worksheetsToDiff);
            // The divider column rebuild only happens for annual-grouped layouts, where subyear
            // and annual columns sit in separate blocks.
            if (IsAnnualGrouped) FixSubyearAnnualDividerFormatting();

            // Recalculating here evaluates the header formulas written above before the groupings
            // and workbook-level settings are applied.
            Workbook.Application.Calculate();
            ApplyCustomGroupingCollapses(collapsedRows);
            ApplyCustomColumnGroupings(columnGroupings);
            Workbook.Application.Iteration = customWorkbook.Workbook.Application.Iteration;
            // The custom workbook's FP.DataSourceName value is written as text into the cell that
            // this workbook's FP.DataSourceName refers to.
            FrontPage.WorksheetNamesManager.GetName("FP.DataSourceName").RefersToRange.Value
                                       = customWorkbook.FrontPage.WorksheetNamesManager.GetName("FP.DataSourceName").RefersToValue.ToString();
            Workbook.RecalculateOnOpen = true;
            // Only names that this workbook lacks are copied from the new workbook; existing names
            // keep their current definitions.
            UpdateWorkbookNameManager(newWorkbook);

            CellCommentHandler.ResetCommentsSize(this);
            CopyTabsStyling(this, customWorkbook);
            CopyBuiltInProperties(customWorkbook);
        }
        
        /// <summary>
        /// Clears every period header cell on each standard worksheet and writes the period's
        /// string form, so headers are constants until SetLastFyPeriodFormula and
        /// SetLastFullPeriodSetHeaderFormulas restore formulas for the last periods.
        /// </summary>
        public void HardcodeAllPeriodHeaders()
        {
            foreach (var worksheetName in StandardWorksheets.Keys)
            {
                foreach (var period in GetColumnManagerByWorksheet(worksheetName).PeriodHeaders)
                {
                    period.Value.ClearContents();
                    period.Value.Value = period.Key.ToString();
                }
            }
        }

        /// <summary>
        /// Returns null when GetCell yields no IRange for this row name and period, so callers must
        /// check for null before use.
        /// </summary>
        public ResultIndexedCell GetIndexedCell(string rowName, Period period)
        {
            if (GetCell(rowName, period) is IRange cell)
            {
                return new ResultIndexedCell(cell, rowName, period, this);
            }
            return null;
        }

        public ResultIndexedCell GetIndexedCell(CellIndex cellIndex)
        {
            if (GetCell(cellIndex) is IRange cell)
            {
                return new ResultIndexedCell(cell, cellIndex, this);
            }
            return null;
        }

        /// <summary>
        /// Only the indexed cell's row name and column are used; a new CellIndex is built from them
        /// for the result cell.
        /// </summary>
        public ResultIndexedCell GetIndexedCell(IndexedCell indexedCell)
        {
            if (GetCell(indexedCell.RowName, indexedCell.Column) is IRange cell)
            {
                var cellIndex = new CellIndex(indexedCell.RowName, indexedCell.Column);
                return new ResultIndexedCell(cell, cellIndex, this);
            }
            return null;
        }
        /// <summary>
        /// We need to set the row name via result, since the Result is the first stop of our search, it will have common row name by default if available
        /// - If there is no common row name, we need to find if the company specific row name exists in the Update, in which case we can assume
        ///     the company specific exists in the result as a shared company specific row, (i.e., step 2 of company specific inclusion)
        /// - In the rare case that we find no common nor shared company sepcific, then we can assume the company specific must mean that there are two different ones under the same identifier
        ///
        /// Step 3 using Identifier:
        /// For instance, 
        /// DPS_FY2017_OLD in Updater,
        /// DPS_2012A_USD in Result for 2012 period. => so we set DPS_FY2017_OLD to have identifier DPS, shared company specific
        /// and instead of comparing by Name, we'll be comparing by Identifier.
        /// </summary>
        /// <param name="resultCell"></param>
        /// <param name="updaterWorkbook"></param>
        /// <param name="rowNamesMapper"></param>
        /// <returns></returns>
        public string GetResultRowNameToIndex(IRange resultCell, UpdaterWorkbook updaterWorkbook, RowNamesMapper rowNamesMapper)
        {
            var resultRowName = GetRowNames(resultCell);
            // Null when the cell has no row names or no company-specific part. In that case the
            // lookup at the end receives null.
            var resultIdentifier = resultRowName?.CompanySpecific?.Identifier;

            if (resultRowName != null)
            {
                // The shared company-specific search only runs for an identifier that the mapper
                // does not yet know; known identifiers fall through to the common-name lookup.
                if (resultRowName.CompanySpecific?.Identifier != null && !rowNamesMapper.ResultNameExists(resultIdentifier))
                {
                    // check against shared company specific, using the identifier
                    string sharedCompanySpecificName = updaterWorkbook.GetSharedCompanySpecificName(resultRowName);
                    if (sharedCompanySpecificName != null)
                    {
                        // Recording the mapping makes later cells with the same identifier skip
                        // this branch, because ResultNameExists will then be true.
                        rowNamesMapper.MapResultToCustomRowName(resultIdentifier, sharedCompanySpecificName);
                        return sharedCompanySpecificName;
                    }
                    // With no shared match, the raw identifier becomes the comparison key, and it
                    // is not recorded in the mapper.
                    return resultIdentifier; //last step, sets the identifier instead of the name for comparisons, since there is conflict between the identifier name of one row in the updater and another row in the result
                }
            }
            return rowNamesMapper.GetCommonRowNameByResultName(resultIdentifier); //sets names for everything else
        }

        /// <summary>
        /// Scans column A from row 1 to the row returned by GetLastRow(1, 0) and unhides only rows
        /// that are both grouped and hidden. It runs before ungrouping so that removing a collapsed
        /// group does not leave its rows hidden.
        /// </summary>
        public void UnhideGroupedRows(string worksheetName)
        {
            var worksheet = GetStandardWorksheet(worksheetName);
            foreach (var row in worksheet.Worksheet.GetRange(1, 1, worksheet.Worksheet.GetLastRow(1, 0).Row, 1).EnumerableRows.Select(r => r.EntireRow))
            {
                if (row.GroupLevel > 0 && row.IsHidden) row.IsHidden = false;
            }
        }

        /// <summary>
        /// For each worksheet with saved groupings, clears all row groups and rebuilds them from
        /// the named start and end rows. A failing name lookup skips only that group. Any other
        /// exception ends the whole pass and is logged as a warning, so later worksheets keep no
        /// groups.
        /// </summary>
        public void UpdateCustomRowGroupings(Dictionary<string, IList<RowGroup>> customGroupings, ILogger logger)
        {
            logger.Information("Updating custom row groupings in result workbook.");
            try
            {
                foreach (var worksheetGroupings in customGroupings)
                {
                    var worksheet = GetStandardWorksheet(worksheetGroupings.Key);
                    if (worksheet != null)
                    {

                        UnhideGroupedRows(worksheet.Name);

                        // Removes every existing row group down to the last used row of column A,
                        // so the saved groupings are applied to a sheet with no groups.
                        worksheet.Worksheet.UngroupRows(1, worksheet.Worksheet.GetLastRow(1, 0).Row, true);

                        // Groups are created starting from the highest Level.
                        foreach (var rowGroup in worksheetGroupings.Value.OrderByDescending(g => g.Level))
                        {
                            IRange startRange = null;
                            IRange endRange = null;
                            try
                            {
                                startRange = worksheet.Worksheet.Workbook.GetRangeByName(rowGroup.StartRowName);
                                endRange = worksheet.Worksheet.Workbook.GetRangeByName(rowGroup.EndRowName);
                            }
                            catch (Exception ex)
                            {
                                logger.Warning(ex, $"Failed to get range by name for grouping in worksheet {worksheetGroupings.Key} with start row name {rowGroup.StartRowName} and end row name {rowGroup.EndRowName}");
                                continue;
                            }

                            // Groups whose start or end name is missing or resolves to a different
                            // worksheet are skipped.
                            if (startRange != null && endRange != null &&
                                startRange.Worksheet.Name.Equals(worksheet.Name) && endRange.Worksheet.Name.Equals(worksheet.Name))
                            {

                                // Groups that contain a subgroup are created without the hidden
                                // flag; the others are hidden according to IsHidden.
                                if (rowGroup.HasSubGroup)
                                {
                                    worksheet.Worksheet.GroupRows(startRange.Row, endRange.Row);
                                }
                                else
                                {
                                    worksheet.Worksheet.GroupRows(startRange.Row, endRange.Row, rowGroup.IsHidden);
                                }
                            }
                        }
                    }
                }
                logger.Information("Applying groupings completed.");
            }
            catch (Exception exception)
            {
                logger.Warning(exception, "An error occurred while updating custom row groupings in result workbook.");
            }


        }

        /// <summary>
        /// These wrappers ask the worksheet column manager, the summary page column manager or the
        /// names manager to reload.
        /// </summary>
        internal void SyncWorksheetPeriods(string worksheet) => GetColumnManagerByWorksheet(worksheet).Reload();

        internal void SyncSummaryPagePeriods() => SummaryPage.ColumnManager.Reload();

        internal void SyncNames() => NamesManager.Reload();

        /// <summary>
        /// For each diffed sheet that exists, takes the annual headers after MRQ in header order
        /// and points the last one at the one before it. Headers FY2025, FY2026 and FY2027 give the
        /// FY2027 cell a formula that reads the FY2026 header and adds one.
        /// </summary>
        internal void SetLastFyPeriodFormula(IEnumerable<string> worksheetsToDiff)
        {
            foreach (var sheetName in worksheetsToDiff)
            {
                if (!Workbook.CheckWorksheetExists(sheetName)) continue;
                var columnManager = GetColumnManagerByWorksheet(sheetName);

                var consecutiveFyPeriods = columnManager.PeriodHeaders.Keys.Where(x => x.IsAnnual && x > MrqPeriod).ToList();
                // A sheet with fewer than three annual periods after MRQ stops the whole method
                // with a plain Exception, and the sheets after it are not processed.
                if (consecutiveFyPeriods.Count < 3) throw new Exception();
                var lastFyPeriod = consecutiveFyPeriods[consecutiveFyPeriods.Count - 1];
                var secondLastFyPeriod = consecutiveFyPeriods[consecutiveFyPeriods.Count - 2];
                var periodFormula = string.Format(RelativeFyPeriodFormula,
                    columnManager.PeriodHeaders[secondLastFyPeriod].GetAddress(false, false, false, false));
                columnManager.PeriodHeaders[lastFyPeriod].Formula = periodFormula;
            }
        }

        /// <summary>
        /// Links each Drivers consensus-estimate row, in row order, to a Model row. The first one
        /// goes to three rows below the top of tb_ConsensusEstimate and each later one to the next
        /// row down. Rows whose identifier contains "Section_" are left out, and only Drivers
        /// periods at or after MRQ are written.
        /// </summary>
        private void HandleConsensusEstimatesSection()
        {
            var consensusRowNames = Drivers.WorksheetNamesManager.RowNames.Values.Where(x => x.CompanySpecific.Identifier.Contains(ConsensusEstimatesString) && !x.CompanySpecific.Identifier.Contains("Section_")).OrderBy(x => x.CompanySpecific.RefersToRange.Row);
            var firstCeRow = Workbook.GetRangeByName("tb_ConsensusEstimate").Row + 3;

            var driversColumnManager = Drivers.ColumnManager;
            var modelColumnManager = Model.ColumnManager;
            // This query is lazy, so it is evaluated again for every consensus row. Each period it
            // yields must also be a Model header, because it is used to index the Model column
            // manager.
            var ceForecastPeriods = driversColumnManager.PeriodHeaders.Keys.Where(x => x >= MrqPeriod);
            foreach (var ce in consensusRowNames)
            {
                var cell = ce.CompanySpecific.RefersToRange;
                foreach (var period in ceForecastPeriods)
                {
                    var targetCell = cell.ChangeColumns(driversColumnManager.PeriodHeaders[period].Column);
                    // The Formula of the Drivers cell is assigned the single Model cell at the
                    // same period column and the current consensus row.
                    targetCell.Formula = Model.Worksheet.GetRange(firstCeRow, modelColumnManager.PeriodHeaders[period].Column, firstCeRow, modelColumnManager.PeriodHeaders[period].Column);
                }
                firstCeRow++;
            }
        }

        /// <summary>
        /// Names that resolve to no range are skipped; for the others, the detail under that row is
        /// hidden.
        /// </summary>
        private void ApplyCustomGroupingCollapses(List<string> collapsedRows)
        {
            foreach (var rowName in collapsedRows)
            {
                var rowCell = Workbook.GetRangeByName(rowName);
                rowCell?.Worksheet.HideRowDetail(rowCell.Row);
            }
        }

        /// <summary>
        /// Each list holds column numbers in ascending order, and every gap between neighbours
        /// becomes a column group. The list [3, 4, 8] groups columns 5 to 7. Lists with fewer than
        /// two entries, and keys that are not standard worksheets, do nothing.
        /// </summary>
        private void ApplyCustomColumnGroupings(Dictionary<string, List<int>> columnGroupings)
        {
            foreach (var worksheetColumnGrouping in columnGroupings)
            {
                var columnGrouping = worksheetColumnGrouping.Value;
                foreach (var columns in columnGrouping.Zip(columnGrouping.Skip(1),
                    (prv, cur) => new { prv, cur }))
                {
                    if (columns.cur != columns.prv + 1)
                    {
                        (GetStandardWorksheet(worksheetColumnGrouping.Key) as StandardWorksheet)?.Worksheet.GroupColumns(
                            columns.prv + 1, columns.cur - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The name's formula is a string literal holding the GUID, so the workbook carries the ID
        /// of the update run that produced it.
        /// </summary>
        private void AddUpdateGuidDefinedName()
        {
            Workbook.AddName("AA.UpdateGuid", $"=\"{UpdateGuid.ToString()}\"", true);
        }

        /// <summary>
        /// Set the header cell formulas of the last full period set so that they are derived from the headers
        /// of the preceding periods, giving the period set correct labels.
        /// 
        /// We could get aggressive and rewrite the formulas for the whole row that refers to an actual historic,
        /// so instead we just rewrite the headers, and then ignore the discrepancy with a huge pile of custom
        /// changes in CustomChangesUpdater and hardcoded cells caught by the mass difference suppressor for
        /// yearless names. Better than nothing, and it takes a lot less time and memory.
        /// </summary>
        private void SetLastFullPeriodSetHeaderFormulas(IEnumerable<string> worksheetsToDiff)
        {
            foreach (var sheetName in worksheetsToDiff)
            {
                if (!Workbook.CheckWorksheetExists(sheetName)) continue;
                var periods = GetColumnManagerByWorksheet(sheetName).PeriodHeaders.Keys.ToList();
                // The year of the last subyear header selects the last period set, subyears and
                // annual alike. Last throws if the sheet has no subyear headers.
                var lastPeriodSetYear = periods.Last(p => !p.IsAnnual).Year;
                var lastPeriodSet = periods.Where(p => p.Year == lastPeriodSetYear).ToList();
                //If the last year includes a transition period, it is not safe 
                //to calculate the relative periods from the logic in this method.
                bool isTransition = lastPeriodSet.Any(p => p.IsTransition);
                // Sets that contain a transition period are left as hardcoded text, because their
                // neighbours do not follow the regular pattern that the templates assume.
                if (isTransition)
                {
                    continue;
                }
                //Scenario 1: 2023A, TransHY12023, H123E, H223E not considered because 2023A contains TransHY12023

                SetSubyearSetFormulas(lastPeriodSet, sheetName);
            }
        }

        /// <summary>
        /// Rewrites row 5 headers of the given set so each derives its label from an earlier
        /// header. Annual periods use the FY formula and subyears use the template at their
        /// position. The first period looks back one fiscal-year-type period, and every other
        /// period looks back one period of its own type.
        /// </summary>
        private void SetSubyearSetFormulas(List<Period> periodSet, string worksheetName)
        {
            List<string> templates;
            switch (PeriodLayout)
            {
                case PeriodLayout.Quarterly:
                    templates = relativeQuarterSubyearFormulas;
                    break;
                case PeriodLayout.HalfYear:
                    templates = relativeHalfYearSubyearFormulas;
                    break;
                case PeriodLayout.Hybrid:
                    templates = relativeHybridSubyearFormulas;
                    break;
                // Only quarterly, half-year and hybrid layouts have template lists; any other
                // layout throws.
                default: throw new ArgumentException("The Period Layout of the result workbook is not supported.");
            }

            // Sorts the caller's list in place. IndexOf below relies on this order to pick
            // templates.
            periodSet.Sort();
            foreach (var period in periodSet)
            {
                var t = period.IsAnnual ? RelativeFyPeriodFormula : templates[periodSet.IndexOf(period)];
                var subyearOfLastYear = periodSet.IndexOf(period) == 0 ? PeriodTypeRelations.FiscalYear.PeriodTypeString : period.PeriodType;
                var referend = GetColumnManagerByWorksheet(worksheetName).GetRelativePeriod(period, -1, subyearOfLastYear);
                period.GetRowCell(5).Formula = string.Format(t, referend.GetRowCell(5).GetAddress(false, false, false, false));
            }
        }

        private void TrimUpdatedWorkbook()
        {
            // Nothing is trimmed when MO_Section_LastRow is absent or does not resolve to a range.
            if (!NamesManager.NamedRangeExists("MO_Section_LastRow")) return;

            var refersToCell = NamesManager.GetName("MO_Section_LastRow")?.RefersToRange;
            if (refersToCell != null)
            {
                // The row count comes from the underlying Aspose cells of the Model sheet and is
                // passed to DeleteRows as its second argument, starting just below the
                // MO_Section_LastRow row.
                var modelLastRow = (Model.Worksheet as Aspose.Worksheet).Self.Cells.Rows.Count;
                try
                {
                    // Any exception from the deletion is swallowed, so the Model sheet keeps its
                    // rows when trimming fails.
                    Model.Worksheet.DeleteRows(refersToCell.Row + 1, modelLastRow);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs only when the last Model period of the new workbook differs from the last Model
        /// period here. Each existing table is then redefined to span up to this workbook's last
        /// header column, and its left border moves to that column. Both periods must be headers in
        /// this workbook's Model, because both columns are read from it.
        /// </summary>
        private void FixOutOfWorkingRangeTableFormatting(NewUpdaterWorkbook newWorkbook)
        {
            var newModelLastYear = newWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Last();
            var modelLastYear = Model.ColumnManager.PeriodHeaders.Keys.Last();

            if (newModelLastYear != modelLastYear && newModelLastYear != null && modelLastYear != null)
            {
                var targetColumn = Model.ColumnManager.GetHeaderCellByPeriod(modelLastYear).Column;
                var resultLastColumn = Model.ColumnManager.GetHeaderCellByPeriod(newModelLastYear).Column;
                foreach (var tableName in TablesToExtrapolate)
                {
                    if (NamesManager.NamedRangeExists(tableName))
                    {
                        var range = Workbook.GetRangeByName(tableName);
                        // ChangeColumns(1, targetColumn) reshapes the table range so that it ends
                        // at the last header column, and the name is replaced with that range.
                        var newRange = range.ChangeColumns(1, targetColumn);
                        Workbook.AddName(tableName, newRange, true);
                        // Removes the left border at the new workbook's last-period column and
                        // draws a thin left border at the last column, over the table's rows.
                        Model.Worksheet.GetRange(range.Row, resultLastColumn, range.Row + range.RowsCount - 1, resultLastColumn).RemoveBorders(BorderIndex.Left);
                        Model.Worksheet.GetRange(range.Row, targetColumn, range.Row + range.RowsCount - 1, targetColumn).ApplyBorder(BorderIndex.Left, LineWeightStyle.Thin, ColorLibrary.LanvoraDefaultMisc.DefaultBorderColor);
                    }
                }
            }
        }

        /// <summary>
        /// Diffed worksheets are handled first and recorded, so a supplemental worksheet with the
        /// same name is not bordered a second time. Each sheet is bordered down to the row of its
        /// last-working-row name.
        /// </summary>
        private void FormatModelMrqBorder(IEnumerable<string> worksheetsToDiff)
        {
            var doneWorksheets = new List<string>();
            foreach (var updaterWorksheetName in worksheetsToDiff)
            {
                var updaterWorksheet = GetStandardWorksheet(updaterWorksheetName);
                if (updaterWorksheet != null)
                {
                    var lastWorkingRowCell = Workbook.GetRangeByName(updaterWorksheet.LastWorkingRowName);
                    ApplyMrqBorder(updaterWorksheet, 1, lastWorkingRowCell.Row);
                    doneWorksheets.Add(updaterWorksheetName);
                }
            }
            foreach (var updaterSupplementalWorksheet in StandardSupplementalWorksheets)
            {
                if (!doneWorksheets.Contains(updaterSupplementalWorksheet.Key))
                {
                    var lastWorkingRowCell =
                        Workbook.GetRangeByName(updaterSupplementalWorksheet.Value.LastWorkingRowName);
                    ApplyMrqBorder(updaterSupplementalWorksheet.Value, 1, lastWorkingRowCell.Row);
                    doneWorksheets.Add(updaterSupplementalWorksheet.Key);
                }
            }
        }

        /// <summary>
        /// Clears the right and bottom borders from the first working column through the MRQ
        /// column, then draws a thick left border on the MRQ column. Without endRow, the range runs
        /// to the row returned by GetLastRow(1, 8).
        /// </summary>
        private void ApplyMrqBorder(StandardWorksheet worksheet, int startRow = 1, int? endRow = null)
        {
            var lastRow = endRow ?? worksheet.Worksheet.GetLastRow(1, 8).Row;
            var mrqColumn = worksheet.ColumnManager.GetHeaderCellByIdentifierString(MrqPeriod.Identifier).Column;
            var mrqCell = worksheet.Worksheet.GetRange(startRow, worksheet.FirstWorkingColumnNumber, lastRow, mrqColumn);
            mrqCell.RemoveBorders(BorderIndex.Right, BorderIndex.Bottom);
            mrqCell.ChangeColumns(mrqColumn).ApplyBorder(BorderIndex.Left, LineWeightStyle.Thick, ColorLibrary.LanvoraDefaultMisc.DefaultBorderColor);
            // Annual-grouped sheets show MRQ in both blocks, so the annual MRQ column gets the
            // same thick border.
            if (IsAnnualGrouped)
            {
                var annualMrqColumn = worksheet.ColumnManager.GetHeaderCellByIdentifierString(AnnualMrqPeriod.Identifier).Column;
                mrqCell.ChangeColumns(annualMrqColumn).ApplyBorder(BorderIndex.Left, LineWeightStyle.Thick, ColorLibrary.LanvoraDefaultMisc.DefaultBorderColor);

                if (PeriodLayout == PeriodLayout.Hybrid)
                {
                    // In hybrid layouts a half-year MRQ uses the last period it contains.
                    // Otherwise a helper chooses the most recent half year, and that period's
                    // header column is bordered too.
                    var mostRecentHalfYear = MrqPeriod.PeriodType == "H" ? MrqPeriod.ContainedPeriods.Last() : GetMostRecentHalfyearForAnnualGroupedHybrid(MrqPeriod);
                    mrqCell.ChangeColumns(mostRecentHalfYear.GetRowCell(5).Column).ApplyBorder(BorderIndex.Left, LineWeightStyle.Thick, ColorLibrary.LanvoraDefaultMisc.DefaultBorderColor);
                }
            }
        }

        /// <summary>
        /// Rebuilds the divider column right after the last subyear header by deleting it and
        /// inserting a fresh one. Hybrid layouts also rebuild the divider after the last quarter
        /// and recolour both dividers.
        /// </summary>
        private void FixSubyearAnnualDividerFormatting()
        {
            var lastModelSubyearPeriod = Model.ColumnManager.PeriodHeaders.Keys.Last(p => !p.IsAnnual);
            var column = Model.ColumnManager.GetHeaderCellByPeriod(lastModelSubyearPeriod).Column + 1;

            // Deleting and inserting at the same index leaves all other columns in place, so
            // column and column2 still address the dividers after both rebuilds.
            Model.Worksheet.DeleteColumn(column);
            Model.Worksheet.InsertColumn(column);

            if (PeriodLayout == PeriodLayout.Hybrid)
            {
                var lastModelQuarterlyPeriod = Model.ColumnManager.PeriodHeaders.Keys.Last(p => p.PeriodType == "Q");
                var column2 = Model.ColumnManager.GetHeaderCellByPeriod(lastModelQuarterlyPeriod).Column + 1;

                Model.Worksheet.DeleteColumn(column2);
                Model.Worksheet.InsertColumn(column2);
                // Covers the first divider column from row 1 to the MO_Section_ModelChecks row.
                var modelChecksRow = Model.Worksheet.GetRange(1, column, Workbook.GetRangeByName("MO_Section_ModelChecks").Row, column);
                var namesToIgnore = new List<string>();
                namesToIgnore.Add("MO_Checks_IS");
                namesToIgnore.Add("MO_Checks_CF");
                namesToIgnore.Add("MO_Checks_BS");
                var rowsToIgnore = new List<int>();
                foreach (var name in namesToIgnore)
                {
                    if (NamesManager.NamedRangeExists(name))
                    {
                        rowsToIgnore.Add(Workbook.GetRangeByName(name).Row);
                    }
                }
                foreach (var dividerCell in modelChecksRow.GetCells())
                {
                    // Cells already in the header colour, and cells on the IS, CF and BS check
                    // rows that exist, keep their colour. All other cells get the background
                    // colour in both divider columns.
                    if (dividerCell.InteriorColor != ColorLibrary.LanvoraDefaultInterior.Header && !rowsToIgnore.Contains(dividerCell.Row))
                    {
                        dividerCell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
                        dividerCell.ChangeColumns(column2).InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
                    }
                }
            }
        }

        /// <summary>
        /// Hide worksheets that are hidden in the custom workbook
        /// </summary>
        private void HideWorksheetsInResultWorkbook(CustomUpdaterWorkbook customUpdaterWorkbook)
        {
            // Each custom sheet is cast to the Aspose worksheet to read Visible. Sheets missing
            // here are skipped, and sheets are only ever hidden, never made visible.
            foreach (var worksheet in customUpdaterWorkbook.Workbook.GetWorksheets())
            {
                var asposeWorkook = (Aspose.Worksheet)worksheet;
                if (Workbook.CheckWorksheetExists(asposeWorkook.Name) && !asposeWorkook.Visible)
                {
                    Workbook.GetWorksheet(asposeWorkook.Name).Visible = false;
                }
            }
        }

        private void UpdateWorkbookNameManager(LanvoraWorkbook newWorkbook)
        {
            // When the two names managers compare equal, nothing is copied.
            if (!NamesManager.Equals(newWorkbook.NamesManager))
            {
                foreach (var name in newWorkbook.NamesManager.AllNames.Values)
                {
                    if (!Workbook.CheckNameExists(name.NameIdentifier.FullIdentifier))
                    {
                        Workbook.AddName(name.NameIdentifier.FullIdentifier, name.RefersTo, true);
                    }
                }
            }
        }

        /// <summary>
        /// When the custom workbook's net-shares price row chains forward from its first forecast
        /// cell, that cell's value replaces the matching result cell. The result cell is then
        /// highlighted and commented.
        /// </summary>
        private void HardcodeNetSharePrice(CustomUpdaterWorkbook customWorkbook)
        {
            if (CheckIfNetSharesPriceIsCarriedForward(customWorkbook))
            {
                // The cell is read from the custom workbook and written into this workbook.
                // CheckIfNetSharesPriceIsCarriedForward has already confirmed it has a value.
                var cell = GetFirstForecastNetSharesPriceCell(customWorkbook);
                var resultCell = GetFirstForecastNetSharesPriceCell(this);

                if (resultCell != null)
                {
                    resultCell.Value = cell.Value;
                    var comment = new CellComment("Formula from previous version pasted as value.");
                    CellCommentHandler.HighlightAndComment(resultCell, comment);
                }
            }
        }

        /// <summary>
        /// Returns the MO_CFSum_NetShares_Price cell at the first forecast header of the given
        /// workbook's Model. First throws if the Model has no forecast period.
        /// </summary>
        private IRange GetFirstForecastNetSharesPriceCell(UpdaterWorkbook workbook)
        {
            var firstForecastPeriod = workbook.Model.ColumnManager.PeriodHeaders.Keys.Where(p => p.IsForecastPeriod).First();
            var rowName = "MO_CFSum_NetShares_Price";

            return workbook.GetCell(rowName, firstForecastPeriod);
        }

        /// <summary>
        /// Returns true only if the first forecast cell has a value and each later subyear cell's
        /// formula mentions the previous subyear cell's address. If the first forecast is in column
        /// K, the next subyear formula must contain the K address, the one after must contain that
        /// cell's address, and so on; annual columns are skipped.
        /// </summary>
        private bool CheckIfNetSharesPriceIsCarriedForward(CustomUpdaterWorkbook workbook)
        {
            var rowName = "MO_CFSum_NetShares_Price";

            var firstForecastPeriod = workbook.Model.ColumnManager.PeriodHeaders.Keys.Where(p => p.IsForecastPeriod).First();
            if (workbook.GetCell(rowName, firstForecastPeriod)?.Value == null) return false;

            var firstFcfPeriod = firstForecastPeriod;
            foreach (var period in workbook.Model.ColumnManager.PeriodHeaders.Keys.Where(p => p > firstForecastPeriod))
            {
                if (!period.IsAnnual)
                {
                    var prevCell = workbook.GetCell(rowName, firstFcfPeriod);
                    if (!CheckIfCellRefersToPreviousCell(workbook.GetCell(rowName, period), prevCell)) return false;
                    // The chain moves on only through subyear periods, so an annual column never
                    // becomes the previous cell.
                    firstFcfPeriod = period;
                }
            }
            return true;
        }

        /// <summary>
        /// A plain substring test on the formula text; cells without a formula always return false.
        /// </summary>
        private bool CheckIfCellRefersToPreviousCell(IRange cell, IRange previousCell)
        {
            if (cell.HasFormula)
            {
                string formulae = cell.Formula.ToString();
                string previousCelladdress = previousCell.GetAddress(false, false, false, false);
                if (formulae.Contains(previousCelladdress))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tab colours are copied by worksheet name. An exception for any one sheet is swallowed
        /// and the loop moves on to the next sheet.
        /// </summary>
        private void CopyTabsStyling(ResultUpdaterWorkbook resultUpdaterWorkbook, CustomUpdaterWorkbook customWorkbook)
        {
            var customWorksheets = customWorkbook.Workbook.GetWorksheets();

            foreach (var worksheet in customWorksheets)
            {
                try
                {
                    resultUpdaterWorkbook.Workbook.GetWorksheet(worksheet.Name).TabColor = worksheet.TabColor;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// The built-in document properties of the custom workbook are assigned to this workbook.
        /// </summary>
        private void CopyBuiltInProperties(CustomUpdaterWorkbook customWorkbook)
        {
            Workbook.BuiltInProperties = customWorkbook.Workbook.BuiltInProperties;
        }
    }
}
