/*
 * Extends a workbook merge with forecasted annual periods that exist only in the custom workbook
 * and fall after the new workbook's last forecasted annual on its "Model" sheet. The constructor
 * runs first: it finds those periods, inserts one column per period after the last new annual on
 * each standard worksheet being diffed and on each supplemental worksheet not in that set, copies
 * header rows into the new columns, and resyncs the worksheet periods. ExtrapolateAllRows must run
 * after it, because it fetches result cells for the added periods. It sorts each named row by
 * which workbooks hold it and adds one CellResolution per row and added period to the shared
 * Resolutions collection. It then extrapolates the two fixed tables.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using Serilog;
using ToolkitUtilities;
using Updater.CellResolutions;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using XlInterface;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns
{
    /// <summary>
    /// Works on the New, Original, Custom and Result workbooks and the Resolutions collection that
    /// come from CustomColumnExtrap.
    /// </summary>
    public class CustomForecastedAnnualAdder : CustomColumnExtrap
    {
        /// <summary>
        /// Last forecasted annual of the new workbook's "Model" sheet. Inserted columns are placed
        /// right after its header column.
        /// </summary>
        public Period LastNewAnnual { get; }
        /// <summary>
        /// Comparable annual that the new-row and custom-choice paths read from New and Original.
        /// It may be null, and HandleNewRow then takes its no-comparable branch.
        /// </summary>
        private Period LastCommonAnnual { get; }
        /// <summary>
        /// Custom annuals later than LastNewAnnual, in the order of
        /// PeriodCollectionsHelper.CustomPeriods. The constructor reassigns it, so the
        /// initializer's list is never the one read.
        /// </summary>
        public List<Period> AddedCustomAnnuals { get; } = new List<Period>();

        /// <summary>
        /// Header formulas queued by ExtrapolateHeaderData and converted by AddFormulas. The list
        /// is never cleared, so it keeps entries from every worksheet processed so far.
        /// </summary>
        private List<FormulaToConvert> FormulasToConvert { get; } = new List<FormulaToConvert>();

        public CustomForecastedAnnualAdder(UpdaterWorkbookContainer workbookContainer,
                                           ConflictCellsHelper conflictCellsHelper,
                                           Resolutions resolutions,
                                           PeriodCollectionsHelper periodCollectionsHelper,
                                           CustomWorkbookDetectedChanges customChanges,
                                           bool preserveDrivers) : base(workbookContainer,
                                                                                    conflictCellsHelper,
                                                                                    resolutions,
                                                                                    periodCollectionsHelper,
                                                                                    customChanges,
                                                                                    preserveDrivers)
        {
            // Both anchor periods are read from the "Model" sheet only, and they are used for
            // every worksheet.
            LastCommonAnnual = GetCommonForecastedFy(NewWorkbook, OriginalWorkbook, "Model");
            LastNewAnnual = GetForecastedAnnuals(NewWorkbook, "Model").Last();

            // This must follow the LastNewAnnual assignment, because the filter compares against
            // it.
            AddedCustomAnnuals = GetAddedCustomAnnuals();

            // Adds columns only to diffed standard worksheets that the result workbook actually
            // contains.
            foreach (var standardWorksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                if (ResultWorkbook.HasWorksheet(standardWorksheetName))
                {
                    AddExtendedForcastedAnnuals(standardWorksheetName);
                    ResultWorkbook.SyncWorksheetPeriods(standardWorksheetName);
                }
            }
            // Supplemental worksheets that are already in the diffed set were extended by the
            // previous loop. They are skipped here so their columns are not inserted twice.
            foreach (var supplementalWorksheet in ResultWorkbook.StandardSupplementalWorksheets)
            {
                if (!CustomChanges.StandardWorksheetsDiffed.Contains(supplementalWorksheet.Key))
                {
                    AddExtendedForcastedAnnuals(supplementalWorksheet.Key);
                    ResultWorkbook.SyncWorksheetPeriods(supplementalWorksheet.Key);
                }
            }
        }

        /// <summary>
        /// Fills the columns added by the constructor row by row. Only rows in each worksheet's
        /// future working range are handled, and only those whose company-specific identifier is
        /// non-empty.
        /// </summary>
        public void ExtrapolateAllRows(RowNamesMapper rowNamesMapper)
        {
            // With no added annuals there are no new columns, so neither worksheets nor tables are
            // touched.
            if (AddedCustomAnnuals.Count == 0)
            {
                return;
            }

            foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
            {
                var resultWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);
                if (resultWorksheet is null)
                {
                    continue;
                }
                var newColumnManager = NewWorkbook.GetStandardWorksheet(worksheetName).ColumnManager;
                var originalColumnManager = OriginalWorkbook.GetStandardWorksheet(worksheetName).ColumnManager;
                // Only added annuals that also appear in the custom worksheet's own period headers
                // are resolved for that sheet.
                var workingPeriods = CustomWorkbook.GetStandardWorksheet(worksheetName).ColumnManager.PeriodHeaders.Keys.Intersect(AddedCustomAnnuals).ToList();

                foreach (var resultWorksheetRow in resultWorksheet.GetFutureWorkingRange(true).EnumerableRows)
                {
                    var resultRowName = ResultWorkbook.NamesManager.WorksheetNamesManagers[worksheetName]
                                                      .GetRowNamesByRow(resultWorksheetRow.Row)?.CompanySpecific?.Identifier;
                    if (string.IsNullOrEmpty(resultRowName))
                    {
                        continue;
                    }

                    // Falls back to the result name when the mapper has no common name for it.
                    var commonRowName = rowNamesMapper.GetCommonRowNameByResultName(resultRowName) ?? resultRowName;

                    // The row name is missing from the custom workbook, so it is extrapolated from
                    // the new workbook's last common annual.
                    if (!CustomWorkbook.NamesManager.NamedRangeExists(commonRowName))
                    {
                        HandleNewRow(commonRowName, workingPeriods, LastCommonAnnual);
                        continue;
                    }

                    // The row is named in both custom and new, so each cell goes through the
                    // three-way merge in MergeCell.
                    if (NewWorkbook.NamesManager.NamedRangeExists(commonRowName))
                    {
                        HandleCommonRow(commonRowName, workingPeriods, originalColumnManager, newColumnManager);
                        continue;
                    }

                    // The remaining case is a row named in custom but not in new, which keeps the
                    // custom workbook's own cells.
                    HandleCustomChoiceRow(commonRowName, workingPeriods, LastCommonAnnual);
                }
            }

            // Non-diffed supplemental worksheets use the full AddedCustomAnnuals list rather than
            // a per-sheet intersection. They also handle only rows that the new workbook names,
            // all of them through HandleNewRow.
            foreach (var worksheet in ResultWorkbook.StandardSupplementalWorksheets)
            {
                if (CustomChanges.StandardWorksheetsDiffed.Contains(worksheet.Key))
                {
                    continue;
                }
                foreach (var resultWorksheetRow in worksheet.Value.GetFutureWorkingRange(true).EnumerableRows)
                {
                    var resultRowName = worksheet.Value.WorksheetNamesManager.GetRowNamesByRow(resultWorksheetRow.Row)?.CompanySpecific?.Identifier;
                    if (string.IsNullOrEmpty(resultRowName))
                    {
                        continue;
                    }

                    var commonRowName = rowNamesMapper.GetCommonRowNameByResultName(resultRowName) ?? resultRowName;

                    if (NewWorkbook.NamesManager.NamedRangeExists(commonRowName))
                    {
                        HandleNewRow(commonRowName, AddedCustomAnnuals, LastCommonAnnual);
                    }
                }
            }
            // The two tables lie outside the working range and are extended separately with the
            // same added annuals.
            ExtrapolateTablesOutOfWorkingRange("tb_ConsensusEstimate", AddedCustomAnnuals);
            ExtrapolateTablesOutOfWorkingRange("tb_StockPrice", AddedCustomAnnuals);
        }

        /// <summary>
        /// Passes the custom target cell in the slot that CreateCellResolution fills with the
        /// custom cell under MergeDecision.Custom. The original and new cells come from
        /// lastCommonAnnual, not from a comparable period chosen by GetComparableFy.
        /// </summary>
        public CellResolution BuildCustomChoiceRowCellResolution(string rowName, Period targetPeriod, Period lastCommonAnnual)
        {
            var customTargetIndexedCell = CustomWorkbook.GetIndexedCell(rowName, targetPeriod);

            return Resolutions.ResolutionFactory.Create(ResultWorkbook.GetIndexedCell(rowName, targetPeriod),
                                                        customTargetIndexedCell,
                                                        OriginalWorkbook.GetIndexedCell(rowName, lastCommonAnnual),
                                                        customTargetIndexedCell,
                                                        NewWorkbook.GetIndexedCell(rowName, lastCommonAnnual));
        }

        /// <summary>
        /// Creates a cell resolution where a new row is extrapolated.
        /// Doesn't consider if Result and Custom workbooks have match rows
        /// </summary>
        public CellResolution BuildNewRowCellResolution(string rowName, Period targetPeriod, Period lastCommonAnnual)
        {
            var resultTargetIndexedCell = ResultWorkbook.GetIndexedCell(rowName, targetPeriod);
            // Without a comparable period, the result target is its own source and the cell is
            // marked as a hardcode extrapolation with the no-comparable comment.
            if (lastCommonAnnual is null)
            {
                return Resolutions.ResolutionFactory.Create(resultTargetIndexedCell,
                                                            resultTargetIndexedCell,
                                                            customDecisionComment: ToolkitUtilities.CellComments.NoComparablePeriodsFound,
                                                            is_hardcodeExtrapolation: true,
                                                            customTargetIndexedCell: CustomWorkbook.GetIndexedCell(rowName, targetPeriod));
            }
            // Every later branch reads the new workbook's cell at the last common annual.
            var newComparableIndexedCell = NewWorkbook.GetIndexedCell(rowName, lastCommonAnnual);

            // The new workbook's formula is taken, with the original and custom cells left null.
            if (newComparableIndexedCell.Cell.HasFormula)
            {
                return Resolutions.ResolutionFactory.Create(resultTargetIndexedCell,
                                                            newComparableIndexedCell,
                                                            null,
                                                            null,
                                                            newComparableIndexedCell);
            }

            // A hardcoded value in the new workbook is taken as well, but it is flagged as a
            // hardcode extrapolation with the NoValueForLanvoraCell comment.
            if (!(newComparableIndexedCell.Cell.Value is null))
            {
                return Resolutions.ResolutionFactory.Create(resultTargetIndexedCell,
                                                            newComparableIndexedCell,
                                                            OriginalWorkbook.GetIndexedCell(rowName, lastCommonAnnual),
                                                            CustomWorkbook.GetIndexedCell(rowName, targetPeriod),
                                                            newComparableIndexedCell,
                                                            customDecisionComment: ToolkitUtilities.CellComments.NoValueForLanvoraCell,
                                                            is_hardcodeExtrapolation: true);
            }

            // The new comparable cell is empty, so the result cell stays its own source.
            return Resolutions.ResolutionFactory.Create(resultTargetIndexedCell,
                                                        resultTargetIndexedCell,
                                                        OriginalWorkbook.GetIndexedCell(rowName, lastCommonAnnual),
                                                        CustomWorkbook.GetIndexedCell(rowName, targetPeriod),
                                                        newComparableIndexedCell);
        }

        /// <summary>
        /// Maps a merge decision to a resolution. Custom takes the custom cell, and New takes the
        /// new cell while formatting from the custom cell. Any other decision is settled by the
        /// conflict-formula check.
        /// </summary>
        public CellResolution CreateCellResolution(NewIndexedCell newComparable,
                                                   CustomIndexedCell customTarget,
                                                   OriginalIndexedCell originalCell,
                                                   MergeDecision mergeDecision,
                                                   ResultIndexedCell resultTarget,
                                                   UpdaterIndexedCell formattingSource)
        {
            if (mergeDecision == MergeDecision.Custom)
            {
                return Resolutions.ResolutionFactory.Create(resultTarget,
                                                            customTarget,
                                                            originalCell,
                                                            customTarget,
                                                            newComparable);
            }
            else if (mergeDecision == MergeDecision.New)
            {
                return BuildNewCellResolution(resultTarget,
                                              newComparable,
                                              originalCell,
                                              customTarget,
                                              customTarget);
            }

            // When the conflict check keeps the custom cell, the resolution also carries
            // takenOverrideComment.
            if (HandleConflictFormulaCellResolution(newComparable, customTarget, resultTarget, originalCell)
                .TakingCustom)
            {
                return Resolutions.ResolutionFactory.Create(resultTarget,
                                                            customTarget,
                                                            originalCell,
                                                            customTarget,
                                                            newComparable,
                                                            takenOverrideComment: true);
            }

            // Here, unlike the New branch, formatting comes from formattingSource. MergeCell
            // passes the result cell at the comparable new period.
            return BuildNewCellResolution(resultTarget,
                                          newComparable,
                                          originalCell,
                                          customTarget,
                                          formattingSource);
        }

        /// <summary>
        /// Keeps only annual periods strictly after LastNewAnnual. For example, with LastNewAnnual
        /// FY2026 and custom periods FY2025, Q1 2027, FY2027 and FY2028, it yields FY2027 and
        /// FY2028.
        /// </summary>
        private List<Period> GetAddedCustomAnnuals()
            => PeriodCollectionsHelper.CustomPeriods
                                      .Where(x => x > LastNewAnnual && x.IsAnnual)
                                      .ToList();

        private void HandleCommonRow(string rowName,
                                     List<Period> addedCustomAnnuals,
                                     ColumnManager originalColumnManager,
                                     ColumnManager newColumnManager)
        {
            foreach (var customAnnual in addedCustomAnnuals)
            {
                // Each workbook gets its own comparable fiscal year, taken from its own column
                // manager, because the two layouts can differ.
                Resolutions.Add(MergeCell(rowName,
                                          customAnnual,
                                          PeriodCollectionsHelper.GetComparableFy(customAnnual, originalColumnManager),
                                          PeriodCollectionsHelper.GetComparableFy(customAnnual, newColumnManager)));
            }
        }

        private void HandleCustomChoiceRow(string commonRowName, List<Period> addedCustomAnnuals, Period lastCommonAnnual)
        {
            foreach (var customAnnual in addedCustomAnnuals)
            {
                Resolutions.Add(BuildCustomChoiceRowCellResolution(commonRowName, customAnnual, lastCommonAnnual));
            }
        }

        /// <summary>
        /// With a non-null lastCommonAnnual, the work goes to BuildNewRowCellResolution. Otherwise
        /// the no-comparable resolution is built here without a custom target cell.
        /// </summary>
        private void HandleNewRow(string commonRowName, List<Period> addedCustomAnnuals, Period lastCommonAnnual)
        {
            foreach (var customAnnual in addedCustomAnnuals)
            {
                CellResolution cell;
                if (!(lastCommonAnnual is null))
                {
                    cell = BuildNewRowCellResolution(commonRowName, customAnnual, lastCommonAnnual);
                }
                else
                {
                    var resultTargetIndexedCell = ResultWorkbook.GetIndexedCell(commonRowName, customAnnual);
                    cell = Resolutions.ResolutionFactory.Create(resultTargetIndexedCell, resultTargetIndexedCell,
                                                                                     customDecisionComment: ToolkitUtilities.CellComments.NoComparablePeriodsFound,
                                                                                     is_hardcodeExtrapolation: true);
                }
                Resolutions.Add(cell);
            }
        }

        /// <summary>
        /// Reads the original and new comparables at their own periods and the custom cell at the
        /// target period. GetMergeDecision then picks the source, taking PreserveDrivers into
        /// account.
        /// </summary>
        private CellResolution MergeCell(string rowName,
                                         Period targetPeriod,
                                         Period comparableOriginalPeriod,
                                         Period comparableNewPeriod)
        {
            var originalComparableIndexedCell = OriginalWorkbook.GetIndexedCell(rowName, comparableOriginalPeriod);
            var newComparableIndexedCell = NewWorkbook.GetIndexedCell(rowName, comparableNewPeriod);
            var customTargetIndexedCell = CustomWorkbook.GetIndexedCell(rowName, targetPeriod);

            var mergeDecision = GetMergeDecision(originalComparableIndexedCell,
                                                 customTargetIndexedCell,
                                                 newComparableIndexedCell,
                                                 PreserveDrivers);

            return CreateCellResolution(newComparableIndexedCell,
                                        customTargetIndexedCell,
                                        originalComparableIndexedCell,
                                        mergeDecision,
                                        ResultWorkbook.GetIndexedCell(rowName, targetPeriod),
                                        ResultWorkbook.GetIndexedCell(rowName, comparableNewPeriod));
        }
        /// <summary>
        /// Always takes the new comparable cell as source. A hardcoded source only adds the
        /// LanvoraHardcodeUnavailable comment.
        /// </summary>
        private CellResolution BuildNewCellResolution(ResultIndexedCell targetIndexedCell,
                                                      NewIndexedCell newComparableIndexedCell,
                                                      OriginalIndexedCell originalComparableIndexedCell,
                                                      CustomIndexedCell customTargetIndexedCell,
                                                      UpdaterIndexedCell formattingSourceIndexedCell)
        {
            if (BaseColumnExtrapolator.IsHardcode(newComparableIndexedCell))
            {
                return Resolutions.ResolutionFactory.Create(targetIndexedCell,
                                                            newComparableIndexedCell,
                                                            originalComparableIndexedCell,
                                                            customTargetIndexedCell,
                                                            newComparableIndexedCell,
                                                            formattingSourceIndexedCell,
                                                            customDecisionComment: ToolkitUtilities.CellComments.LanvoraHardcodeUnavailable);
            }

            return Resolutions.ResolutionFactory.Create(targetIndexedCell,
                                                        newComparableIndexedCell,
                                                        originalComparableIndexedCell,
                                                        customTargetIndexedCell,
                                                        newComparableIndexedCell,
                                                        formattingSourceIndexedCell);
        }

        /// <summary>
        /// Inserts one column per added annual to the right of the LastNewAnnual header and fills
        /// its cells from row 1 down to the header row.
        /// </summary>
        private void AddExtendedForcastedAnnuals(string worksheetName)
        {
            // The header lookup runs before the empty check, so it happens for every worksheet
            // passed in.
            var lastNewAnnualCell = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders[LastNewAnnual];
            if (AddedCustomAnnuals.Count == 0)
            {
                return;
            }
            var resultWorksheet = lastNewAnnualCell.Worksheet;
            var row = lastNewAnnualCell.Row;

            // For example, if the last new annual sits in column 10 and two annuals are added, the
            // columns go in at 11 and 12. Column 10 stays the header source for both, because
            // inserts happen only to its right.
            var col = lastNewAnnualCell.Column + 1;
            foreach (var customAnnual in AddedCustomAnnuals)
            {
                resultWorksheet.InsertColumn(col);
                // Covers rows 1 through the period header row of the new column only. Rows below
                // the header are filled later by ExtrapolateAllRows.
                foreach (var resultCell in resultWorksheet.GetRange(1, col, row, col).GetCells())
                {
                    ExtrapolateHeaderData(resultCell, customAnnual, row, lastNewAnnualCell);
                }
                col++;
            }

            // Recalculates before syncing, so the period headers written as text are read back
            // into the column manager. Formula conversion then runs against the updated layout.
            ResultWorkbook.Workbook.Application.Calculate();
            ResultWorkbook.SyncWorksheetPeriods(worksheetName);
            // Converts every queued formula, including those queued for worksheets processed
            // earlier.
            AddFormulas();
        }

        /// <summary>
        /// Fills one header-area cell of an inserted column from the same row of the last annual
        /// column. Despite its name, customCell is in the result workbook.
        /// </summary>
        private void ExtrapolateHeaderData(IRange resultCell, Period addedPeriod, int periodHeaderRow, IRange lastColumnHeaderCell)
        {
            // Same row as resultCell, in the column of the last new annual header.
            var customCell = resultCell.ChangeColumns(lastColumnHeaderCell.Column);
            CellCommentHandler.DuplicateFormattingAndComments(resultCell, customCell, false);

            // The period header row receives the added period's text. Every other row copies from
            // the source cell.
            if (resultCell.Row == periodHeaderRow)
            {
                resultCell.Value = addedPeriod.ToString();
            }
            else if (customCell.HasFormula)
            {
                // Formulas are queued rather than copied at once, and they are converted after
                // recalculation and period sync. Both workbook arguments are the result workbook.
                FormulasToConvert.Add(new FormulaToConvert(resultCell, customCell, ResultWorkbook, ResultWorkbook));
            }
            else
            {
                resultCell.Value = customCell.Value;
            }
        }
        /// <summary>
        /// Calls Convert on each queued FormulaToConvert in insertion order.
        /// </summary>
        private void AddFormulas()
        {
            foreach (var formula in FormulasToConvert)
            {
                formula.Convert();
            }
        }
    }
}
