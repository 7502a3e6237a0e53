/*
 * Copies worksheets that exist only in a custom workbook into a result workbook, then restores and
 * re-targets their formulas, data validations, chart series ranges and defined names. The work
 * runs in two phases. AddWorksheets strips each sheet's formulas, validation formulas and chart
 * ranges into per-worksheet caches before copying it, so the copy carries no live references. It
 * then creates workbook-scoped names and reconciles worksheet-scoped names. SetAllCachedFormulas
 * must run afterwards: it writes the cached values back and rewrites them through the
 * CellIndexTranslator against the result layout. The caches are keyed by worksheet name, and each
 * name can be cached only once per instance, because Dictionary.Add throws on a repeat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Aspose;
using Aspose.Cells;
using Serilog;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.Utilities;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;
using XlInterface.Exceptions;

namespace Updater.WorkExtrapolator
{
    public class CustomWorksheetExtrapolator
    {
        private const string TableFormulaString = "TABLE(";
        private readonly CustomUpdaterWorkbook customWorkbook;
        private readonly CellIndexTranslator translator;
        private readonly ILogger logger;
        private ResultUpdaterWorkbook resultWorkbook;

        /// <summary>
        /// Worksheets that were copied successfully, in the order they were copied.
        /// SetAllCachedFormulas restores only these.
        /// </summary>
        private List<AddedWorksheet> AddedWorksheets { get; } = new List<AddedWorksheet>();

        /// <summary>
        /// Formulas removed from each custom worksheet before copying, keyed by worksheet name.
        /// They are written back to both the custom sheet and its copy.
        /// </summary>
        private Dictionary<string, List<FormulaCache>> FormulaCaches { get; } =
            new Dictionary<string, List<FormulaCache>>();

        /// <summary>
        /// Validation Formula1/Formula2 values removed before copying, keyed by worksheet name.
        /// </summary>
        private Dictionary<string, List<ValidationCache>> ValidationCaches { get; } =
            new Dictionary<string, List<ValidationCache>>();

        /// <summary>
        /// Chart series Values/XValues removed before copying, keyed by worksheet name. Entries are
        /// identified by chart name plus series index.
        /// </summary>
        private Dictionary<string, List<ChartRangeCache>> ChartRangeCaches { get; } =
            new Dictionary<string, List<ChartRangeCache>>();

        public CustomWorksheetExtrapolator(
            CustomUpdaterWorkbook customWorkbook,
            ResultUpdaterWorkbook resultWorkbook,
            ILogger logger
        )
        {
            this.customWorkbook = customWorkbook;
            this.resultWorkbook = resultWorkbook;
            this.logger = logger;
            // The translator is given both workbooks so it can map references in custom-workbook
            // formulas and chart ranges onto the result workbook.
            this.translator = new CellIndexTranslator(this.customWorkbook, this.resultWorkbook, this.logger);
        }

        public int AddedWorksheetsCount => this.AddedWorksheets.Count;

        /// <summary>
        /// Processes the worksheets in list order, because each sheet can set the insertion point
        /// of the next one. Name handling runs only after every sheet has been attempted.
        /// </summary>
        public void AddWorksheets(List<AddedWorksheet> customWorksheets)
        {
            var customWorksheetsCount = customWorksheets.Count();
            for (var customWorksheetsIndex = 0; customWorksheetsIndex < customWorksheetsCount; customWorksheetsIndex++)
            {
                var customWorksheet = customWorksheets[customWorksheetsIndex];
                // The range runs from A1 to the last data cell, so the size check counts blank
                // cells inside that rectangle too.
                var lastDataCell = customWorksheet.Worksheet.GetLastDataCell();
                var worksheetRange = customWorksheet.Worksheet.GetRange(1, 1, lastDataCell.Row, lastDataCell.Column);
                // The limit is 2,000,000 cells. For example, 10,000 rows × 200 columns is exactly
                // 2,000,000 and passes, while 10,000 × 201 throws. The exception leaves
                // AddWorksheets immediately, so later sheets and the name steps are not processed.
                if (worksheetRange.RowsCount * worksheetRange.ColumnsCount > 2000000)
                {
                    this.logger.Warning("Worksheet '" + customWorksheet.Worksheet.Name +
                                        "' has over a million cells. This may cause out-of-memory errors. A likely cause is that the worksheet has been accidentally extended to the last row or column.");
                    throw new OversizedCustomWorksheetException("Error: The " + customWorksheet.Worksheet.Name +
                                                                " worksheet is too large for the Updater to process. This is likely a result of too many blank columns or rows added to the end of the worksheet.");
                }

                // A sheet whose name already exists in the result is skipped without caching. In
                // that case it also does not set the next sheet's AfterWorksheetName.
                if (this.resultWorkbook.WorksheetNames.Contains(customWorksheet.Worksheet.Name))
                {
                    continue;
                }

                try
                {
                    this.ExtrapolateCustomWorksheets(customWorksheet);
                    // The last sheet has no successor, so only earlier sheets can pass on their
                    // name.
                    if (customWorksheetsIndex < customWorksheetsCount - 1)
                    {
                        // If the next sheet's original index is this index + 1 or the same index,
                        // it is chained to be placed after this sheet. With indexes 3 and 4, sheet
                        // 4 goes after sheet 3. With indexes 3 and 5, the next sheet keeps its own
                        // AfterWorksheetName.
                        if (customWorksheets[customWorksheetsIndex].worksheetIndex + 1 ==
                            customWorksheets[customWorksheetsIndex + 1].worksheetIndex ||
                            customWorksheets[customWorksheetsIndex].worksheetIndex ==
                            customWorksheets[customWorksheetsIndex + 1].worksheetIndex)
                        {
                            customWorksheets[customWorksheetsIndex + 1].AfterWorksheetName =
                                customWorksheet.Worksheet.Name;
                        }
                    }

                    this.AddedWorksheets.Add(customWorksheet);
                    this.logger.Information("Added custom worksheet {worksheetName}", customWorksheet.Worksheet.Name);
                }
                catch (WorksheetDoesntExistException e)
                {
                    // The caches were already filled before the copy failed. The stripped
                    // formulas, validations and chart ranges are therefore written back to the
                    // custom sheet so it is left as it was.
                    var worksheetName = customWorksheet.Worksheet.Name;
                    this.logger.Warning(e, "Unable to add custom worksheet {worksheetName}", worksheetName);
                    if (this.FormulaCaches.TryGetValue(worksheetName, out var formulaCache))
                        this.SetCachedFormulas(customWorksheet.Worksheet, formulaCache);
                    if (this.ValidationCaches.TryGetValue(worksheetName, out var validationCache))
                        this.SetCachedValidation(customWorksheet.Worksheet, validationCache);
                    if (this.ChartRangeCaches.TryGetValue(worksheetName, out var chartRangeCache))
                        this.SetCachedChartRanges(customWorksheet.Worksheet, chartRangeCache);
                }
            }

            // Passes the names of every sheet in the input list, including sheets that were
            // skipped because the result already had them.
            this.AddCustomWorkbookScopedNames(customWorksheets.Select(x => x.Worksheet.Name).ToList());

            // This runs after the copies, so that worksheet-scoped names brought over with the new
            // sheets are present in the result workbook.
            this.FixCustomAddedWorksheetScopedNamesInResultWorkbook();
        }

        /// <summary>
        /// Must be called after AddWorksheets. It looks up the cache entries by name, and the
        /// indexer throws for any worksheet that was not cached.
        /// </summary>
        public void SetAllCachedFormulas()
        {
            foreach (var addedWorksheet in this.AddedWorksheets)
            {
                // Formulas and validations are restored first. Chart ranges follow for the same
                // sheet.
                this.SetCachedFormulas(addedWorksheet);
                this.SetCachedChartRanges(addedWorksheet);
            }
        }

        /// <summary>
        /// Caching and stripping happen before Copy, so the copied sheet contains no formulas,
        /// validation formulas or chart ranges that could resolve against the wrong workbook during
        /// the copy.
        /// </summary>
        private void ExtrapolateCustomWorksheets(AddedWorksheet addedWorksheet)
        {
            this.CacheAndDeleteAllFormulas(addedWorksheet.Worksheet);
            this.CacheAndDeleteChartRanges(addedWorksheet.Worksheet);

            // An empty AfterWorksheetName together with index 0 means the sheet belongs at the
            // front. It is copied before the result's first worksheet.
            var muliplePriorWorksheetsBeforeName = addedWorksheet.AfterWorksheetName == string.Empty &&
                                                   addedWorksheet.worksheetIndex ==
                                                   0;

            if (muliplePriorWorksheetsBeforeName)
            {
                addedWorksheet.Worksheet.Copy(
                    this.resultWorkbook.Workbook.GetWorksheet(this.resultWorkbook.WorksheetNames[0]),
                    null);
            }
            else
            {
                // Otherwise the sheet is copied after the named result worksheet. When no name is
                // set, both positions are passed as null and placement is left to Copy.
                addedWorksheet.Worksheet.Copy(null,
                    addedWorksheet.AfterWorksheetName == string.Empty
                        ? null
                        : this.resultWorkbook.Workbook.GetWorksheet(addedWorksheet.AfterWorksheetName));
            }
        }

        /// <summary>
        /// Reconciles the result workbook's worksheet-scoped names against the custom workbook's
        /// worksheet-scoped names, matched by the NameIdentifier string. A result name with no
        /// match is deleted. So is one whose RefersTo contains "#REF", or one with no worksheet
        /// name. Names on a standard supplemental worksheet are kept. Every other name is
        /// re-applied through AddOrUpdateName.
        /// </summary>
        private void FixCustomAddedWorksheetScopedNamesInResultWorkbook()
        {
            var stopwatch = Stopwatch.StartNew();

            var resultWorksheetScopedNames = this.resultWorkbook.Workbook.GetNames()
                .Where(n => !n.IsWorkbookScoped);

            var customWorkbookWorksheetScopedNames = this.customWorkbook.Workbook.GetNames()
                .Where(n => !n.IsWorkbookScoped);

            // Dictionary.Add throws if two custom names produce the same identifier string.
            var customWorkbookNameMapping = new Dictionary<string, IName>();

            foreach (var customName in customWorkbookWorksheetScopedNames)
            {
                customWorkbookNameMapping.Add(customName.NameIdentifier.ToString(), customName);
            }

            this.logger.Information(
                @"Fixing custom-added Worksheet scoped names in the Result workbook. There are {namesInResultCount} names in the result workbook and {namesInCustomCount} names in the custom workbook.",
                resultWorksheetScopedNames.Count(), customWorkbookWorksheetScopedNames.Count());


            var filteredCountCheck = 0;
            var addedNamesCount = 0;
            var namesToDelete = new List<string>();

            // ToList takes a snapshot of the names before AddOrUpdateName changes the workbook's
            // names.
            foreach (var name in resultWorksheetScopedNames.ToList())
            {
                customWorkbookNameMapping.TryGetValue(name.NameIdentifier.ToString(), out var matchingName);
                var brokenReference = name.RefersTo.Contains("#REF");
                var emptyWorksheet = string.IsNullOrEmpty(name.NameIdentifier.WorksheetName);

                if (matchingName == null || brokenReference || emptyWorksheet)
                {
                    var keys = this.resultWorkbook.StandardSupplementalWorksheets.Keys;
                    // The protection applies only to the deletion path. A name on a standard
                    // supplemental worksheet is kept even when it has no match or a broken
                    // reference.
                    if (!keys.Contains(name.NameIdentifier.WorksheetName))
                        namesToDelete.Add(name.NameIdentifier.ToString());
                    continue;
                }

                try
                {
                    // The counter goes up before the call. If the call throws, the exception is
                    // rethrown, which ends the whole reconciliation.
                    addedNamesCount += 1;
                    // Re-applies the result name's own RefersTo. The matching custom name only
                    // decides whether the name is kept.
                    this.resultWorkbook.Workbook.AddOrUpdateName(name.NameIdentifier.ToString(), name.RefersTo,
                        true);
                }
                catch (Exception e)
                {
                    this.logger.Error(e, "Failed to add the worksheet-scoped name '{nameID}' to result workbook",
                        name.NameIdentifier.ToString());
                    throw;
                }
            }

            filteredCountCheck = namesToDelete.Count;

            // A failure in RemoveNames is logged and not rethrown. The "deleted" count logged
            // below is the number of names requested for removal, whether or not the removal
            // succeeded.
            try
            {
                this.resultWorkbook.Workbook.RemoveNames(namesToDelete.ToArray());
            }
            catch (Exception ex)
            {
                this.logger.Error("Error in deleting Names", ex);
            }
            finally
            {
                namesToDelete.Clear();
            }


            this.logger.Information("Total number of {0} names processed: {1} names added , {2} names deleted",
                filteredCountCheck + addedNamesCount, addedNamesCount, filteredCountCheck);
            this.logger.Information("Fixed worksheet-scoped custom-added names in {elapsedTimeMs} ms",
                stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Restores a copied sheet's formulas and validations, then translates every formula. The
        /// cached formulas go back onto the custom sheet as well as the result sheet. The custom
        /// copy is then read, cell by cell, as the source for translation.
        /// </summary>
        private void SetCachedFormulas(AddedWorksheet addedWorksheet)
        {
            var worksheetFormulaCache = this.FormulaCaches[addedWorksheet.Worksheet.Name];
            var worksheetValidationCache = this.ValidationCaches[addedWorksheet.Worksheet.Name];
            var resultWorksheet = this.resultWorkbook.Workbook.GetWorksheet(addedWorksheet.Worksheet.Name);
            var customWorkbookName = addedWorksheet.Worksheet.Workbook.Name;
            this.SetCachedFormulas(addedWorksheet.Worksheet, worksheetFormulaCache);
            this.SetCachedFormulas(resultWorksheet, worksheetFormulaCache);
            // Validation formulas are restored only on the result sheet. The custom sheet's
            // validations stay cleared here.
            this.SetCachedValidation(resultWorksheet, worksheetValidationCache);


            var lastDataCell = resultWorksheet.GetLastDataCell();
            var range = resultWorksheet.GetRange(1, 1, lastDataCell.Row, lastDataCell.Column);
            var cells = range.GetCells();
            if (cells is not null)
            {
                this.logger.Information(
                    $"Setting formulas for {addedWorksheet.Worksheet.Name} - cell count : {cells.Count()}");
                // Each cell is handled in its own try block. A failure highlights and comments
                // that one cell, and the rest of the sheet is still processed.
                foreach (var cell in cells)
                {
                    try
                    {
                        this.SetCachedFormulaOnCell(addedWorksheet, customWorkbookName, cell);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Warning(ex,
                            $"Unable to process formula. Cell Address: {cell.GetAddress(true, true, false, true)}.  Cell Formula: {cell.Formula}");
                        CellCommentHandler.HighlightAndComment(cell, CellComments.UnhandledFormulaSettingError());
                    }
                }
            }
        }

        /// <summary>
        /// Restores the cached series ranges on both the custom sheet and the copy, then rewrites
        /// the copy's ranges for the result workbook.
        /// </summary>
        private void SetCachedChartRanges(AddedWorksheet addedWorksheet)
        {
            var resultWorksheet = this.resultWorkbook.Workbook.GetWorksheet(addedWorksheet.Worksheet.Name);
            // The cache is looked up by the result worksheet's name. This relies on the copy
            // keeping the custom sheet's name.
            var worksheetChartRangeCache = this.ChartRangeCaches[resultWorksheet.Name];
            this.SetCachedChartRanges(addedWorksheet.Worksheet, worksheetChartRangeCache);
            this.SetCachedChartRanges(resultWorksheet, worksheetChartRangeCache);
            this.TranslateChartRanges(resultWorksheet);
        }

        /// <summary>
        /// Translates one result cell's formula from the cell at the same address in the custom
        /// worksheet. The cell is rewritten only when the translated text differs.
        /// </summary>
        private void SetCachedFormulaOnCell(AddedWorksheet addedWorksheet, string workbookName, IRange cell)
        {
            if (!cell.HasFormula)
            {
                return;
            }

            // The address is taken without the worksheet name, so the same relative position is
            // read from the custom sheet.
            var originalCell = addedWorksheet.Worksheet.GetRange(cell.GetAddress(true, true, false, false));
            var result = this.translator.CreateNewFormula(originalCell);
            var formulaResult = result.FormulaResult;

            if (!cell.Formula.ToString().Equals(formulaResult))
            {
                try
                {
                    cell.SetFormula(formulaResult);
                }
                catch (Exception e)
                {
                    this.logger.Warning(e,
                        "Unable to set formula for cell {cellAddress} in worksheet {worksheetName} to new Formula {newFormula}",
                        cell.GetAddress(true, true, false, true),
                        addedWorksheet.Worksheet.Name, formulaResult);
                    CellCommentHandler.HighlightAndComment(cell, CellComments.UnhandledFormulaSettingError());
                    // A cell that could not be set is already marked, so the broken-reference
                    // check is skipped for it.
                    return;
                }
            }

            // we can't detect broken references when we have external workbook links, so we won't check for them
            if (!formulaResult.Contains("https:"))
            {
                this.CheckForBrokenFormulaReferences(originalCell, cell);
            }
        }

        /// <summary>
        /// Parses the custom workbook's formula and checks each relational precedent's RowName
        /// against the result's named ranges. If any one is missing, the cell is highlighted and
        /// commented.
        /// </summary>
        private void CheckForBrokenFormulaReferences(IRange originalCell, IRange cell)
        {
            var relationalPrecedents = this.customWorkbook.ParseFormula(originalCell)
                .RelationalPrecedents;
            var brokenReferences =
                relationalPrecedents.Any(x => !this.resultWorkbook.NamesManager.NamedRangeExists(x.RowName));
            if (brokenReferences)
            {
                CellCommentHandler.HighlightAndComment(cell, CellComments.BrokenFormulaReferences);
            }
        }

        /// <summary>
        /// Caches and clears every formula cell up to the last data cell, except array formulas and
        /// formulas with external references. Those are left in place and are copied unchanged. It
        /// also caches and clears the formulas of each data validation on the sheet.
        /// </summary>
        private void CacheAndDeleteAllFormulas(IWorksheet customWorksheet)
        {
            var lastDataCell = customWorksheet.GetLastDataCell();
            var worksheetRange = customWorksheet.GetRange(1, 1, lastDataCell.Row, lastDataCell.Column);
            var cells = worksheetRange.GetCells()?
                .Where(c => c.HasFormula);
            var worksheetFormulaCache = new List<FormulaCache>();
            var worksheetValidationCache = new List<ValidationCache>();
            var validationsCleaners = new List<(int row, int column)>();
            if (cells is not null)
            {
                foreach (var cell in cells)
                {
                    if (FormulaIdentifierUtilities.IsArrayFormula(cell) ||
                        FormulaIdentifierUtilities.IsExternalRefFormula(cell))
                        continue;
                    worksheetFormulaCache.Add(new FormulaCache(cell));
                    // Clearing the contents is what keeps the formula out of the copy. The cached
                    // entry is the only record of it until it is restored.
                    cell.ClearContents();
                }


                // Validations are read only when the formula-cell sequence is not null. Otherwise
                // no validation is cached or cleared.
                foreach (var validation in (customWorksheet as Aspose.Worksheet).Self.Validations)
                {
                    // Only the first area of each validation is recorded. Its zero-based start row
                    // and column are shifted by one to the one-based positions that GetCell takes.
                    // For example, StartRow 0 and StartColumn 2 become cell (1, 3).
                    var row = validation.Areas[0].StartRow + 1;
                    var column = validation.Areas[0].StartColumn + 1;
                    var vCache = new ValidationCache(row, column, validation);
                    worksheetValidationCache.Add(vCache);
                    validationsCleaners.Add((row, column));
                }
            }

            // Clearing happens in a second loop, after all validations have been cached. This way
            // no validation is changed while the Validations collection is still being read.
            foreach (var (row, column) in validationsCleaners)
            {
                var validationCell = (customWorksheet.GetCell(row, column) as Aspose.Cell);

                var existingValidation = validationCell.Self.GetValidation();

                existingValidation.Formula1 = null;
                existingValidation.Formula2 = null;
            }

            // Dictionary.Add throws if a sheet with this name was already cached by this instance.
            this.FormulaCaches.Add(customWorksheet.Name, worksheetFormulaCache);
            this.ValidationCaches.Add(customWorksheet.Name, worksheetValidationCache);
        }

        /// <summary>
        /// Caches and blanks the Values and XValues of every series in every non-pivot chart. The
        /// entries are keyed by chart name and series index.
        /// </summary>
        private void CacheAndDeleteChartRanges(IWorksheet customWorksheet)
        {
            var worksheetChartRangeCache = new List<ChartRangeCache>();
            var charts = customWorksheet.HasCharts() ? customWorksheet.GetCharts() : null;
            if (charts is not null)
            {
                // updated the chart name(if duplicates) to be able to add as seperate charts in result
                var chartName = charts.Charts
                    .GroupBy(chart => chart.Name)
                    .Where(group => group.Count() > 1)
                    .Select(group => group.Key);

                // Duplicate chart names are made unique so that the name-plus-series cache key
                // points to one chart. For example, three charts named "Sales" become "Sales",
                // "Sales(1)" and "Sales(2)".
                foreach (string name in chartName)
                {
                    var chartList = charts.Charts.Where(chart => chart.Name == name).ToList();

                    for (int i = 1; i < chartList.Count; i++)
                    {
                        chartList[i].Name = chartList[i].Name + '(' + i.ToString() + ')';
                    }
                }

                foreach (var chart in charts.Charts)
                {
                    if (chart.IsPivotChart)
                    {
                        continue;
                    }

                    for (int seriesNumber = 0; seriesNumber < chart.Series.Count; seriesNumber++)
                    {
                        var series = chart.Series[seriesNumber];
                        try
                        {
                            // The entry is added before the series is blanked. If blanking throws,
                            // the cached entry is still kept and the warning is logged.
                            worksheetChartRangeCache.Add(new ChartRangeCache(chart.Name, seriesNumber, series.Values,
                                series.XValues));
                            chart.Series[seriesNumber].Values = string.Empty;
                            chart.Series[seriesNumber].XValues = string.Empty;
                        }
                        catch (Exception e)
                        {
                            this.logger.Warning(e,
                                "Error caching chart ranges for chart {chartName} in worksheet {worksheetName}",
                                chart.Name, customWorksheet.Name);
                        }
                    }
                }
            }

            this.ChartRangeCaches.Add(customWorksheet.Name, worksheetChartRangeCache);
        }

        /// <summary>
        /// Writes each cached formula back to its row and column, with its hyperlink when one was
        /// captured. A hyperlink failure is logged, and the formula stays set.
        /// </summary>
        private void SetCachedFormulas(IWorksheet customWorksheet, List<FormulaCache> cachedFormulas)
        {
            foreach (var formula in cachedFormulas)
            {
                var cell = customWorksheet.GetCell(formula.Row, formula.Column);
                cell.Formula = formula.Formula;
                if (formula.Hyperlink != null)
                {
                    try
                    {
                        cell.Hyperlink = formula.Hyperlink;
                    }
                    catch (Exception e)
                    {
                        this.logger.Warning(e,
                            "Encountered error while trying to set the Hyperlink for cell "
                            + customWorksheet.Name
                            + "!"
                            + cell.GetAddress(true, true, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Writes each cached Formula1/Formula2 onto the validation of the cell at the cached row
        /// and column.
        /// </summary>
        private void SetCachedValidation(IWorksheet customWorksheet, List<ValidationCache> cachedValidations)
        {
            foreach (var validation in cachedValidations)
            {
                var cell = new Aspose.Validation(customWorksheet.GetCell(validation.Row, validation.Column) as Aspose.Cell);
                cell.Formula1 = validation.Formula1;
                cell.Formula2 = validation.Formula2;
            }
        }

        /// <summary>
        /// Writes cached series ranges back onto a worksheet's non-pivot charts. Duplicate names
        /// get the same numbered suffixes as when the ranges were cached, so the names line up with
        /// the cache keys.
        /// </summary>
        private void SetCachedChartRanges(IWorksheet worksheet, List<ChartRangeCache> cachedRanges)
        {
            var charts = worksheet.HasCharts() ? worksheet.GetCharts() : null;
            if (charts is not null)
            {
                var chartName = charts.Charts
                    .GroupBy(chart => chart.Name)
                    .Where(group => group.Count() > 1)
                    .Select(group => group.Key);

                foreach (string name in chartName)
                {
                    var chartList = charts.Charts.Where(chart => chart.Name == name).ToList();

                    for (int i = 1; i < chartList.Count; i++)
                    {
                        chartList[i].Name = chartList[i].Name + '(' + i.ToString() + ')';
                    }
                }

                foreach (var chart in charts.Charts)
                {
                    if (chart.IsPivotChart)
                    {
                        continue;
                    }

                    for (int seriesNumber = 0; seriesNumber < chart.Series.Count; seriesNumber++)
                    {
                        _ = chart.Series[seriesNumber];
                        // FirstOrDefault on this struct returns a default value when nothing
                        // matches. Its ChartValues and ChartXValues are then null, so the series
                        // gets null ranges.
                        var chartValues = cachedRanges.FirstOrDefault(r =>
                                r.ChartName.Equals(chart.Name) && r.SeriesNumber == seriesNumber)
                            .ChartValues;
                        var chartXValues = cachedRanges.FirstOrDefault(r =>
                                r.ChartName.Equals(chart.Name) && r.SeriesNumber == seriesNumber)
                            .ChartXValues;
                        try
                        {
                            chart.Series[seriesNumber].Values = chartValues;
                        }
                        catch (Exception e)
                        {
                            this.logger.Warning(e,
                                "Error while setting cached Values to {value} for chart {chartName} in worksheet {worksheetName}",
                                chartValues,
                                chart.Name, worksheet.Name);
                            // A value that cannot be set is replaced with null. This way the
                            // series does not keep the blank left by caching.
                            chart.Series[seriesNumber].Values = null;
                        }

                        try
                        {
                            chart.Series[seriesNumber].XValues = chartXValues;
                        }
                        catch (Exception e)
                        {
                            this.logger.Warning(e,
                                "Error while setting cached XValues to {value} for chart {chartName} in worksheet {worksheetName}",
                                chartXValues, chart.Name, worksheet.Name);
                            chart.Series[seriesNumber].XValues = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates, in the result workbook, workbook-scoped names that the custom workbook defines
        /// on the given worksheets. A name is skipped if the result already has it, if it has no
        /// range, if its range lies on another sheet, or if the result lacks that sheet.
        /// </summary>
        private void AddCustomWorkbookScopedNames(List<string> customWorksheetNames)
        {
            var stopwatch = Stopwatch.StartNew();
            var customNames = this.customWorkbook.NamesManager.AllNames.Values;
            var customNamesCount = customNames.Count();
            // Above 1000 names the count is logged as a warning rather than as information.
            // Processing continues either way.
            if (customNamesCount > 1000)
            {
                this.logger.Warning(
                    $"About to process {customNamesCount} names in custom workbook. The update may run slowly or not at all.");
            }
            else
            {
                this.logger.Information($"About to process {customNamesCount} names in custom workbook.");
            }

            foreach (var name in customNames)
            {
                if (this.resultWorkbook.NamesManager.CheckNameExists(name.Identifier) ||
                    name.RefersToRange == null) continue;
                var worksheetName = name.RefersToRange?.Worksheet.Name;
                if (worksheetName is null || !customWorksheetNames.Contains(worksheetName))
                {
                    continue;
                }

                if (this.resultWorkbook.Workbook.GetWorksheet(worksheetName) is not { } resultWorksheet) continue;
                const bool INCLUDE_WORKSHEET_NAME = false, INCLUDE_WORKBOOK_NAME = false, IS_ABSOLUTE = false;
                // The address is taken relative and without sheet or workbook names. The same
                // cells are then looked up on the result sheet of the same name.
                var rangeString = name.RefersToRange?.GetAddress(INCLUDE_WORKSHEET_NAME, INCLUDE_WORKBOOK_NAME, IS_ABSOLUTE, false);
                if (resultWorksheet.GetRange(rangeString) is { } resultRange)
                {
                    resultRange.AddNameToWorkbookScope(name.NameIdentifier.FullIdentifier);
                }
            }

            this.logger.Information("Added custom workbook scoped names in {elapsedTimeMs} ms",
                stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Rewrites each non-pivot chart series on the result sheet through the translator. If any
        /// series is flagged invalid, the workbook warning flag is set and the worksheet name is
        /// recorded.
        /// </summary>
        private void TranslateChartRanges(IWorksheet resultWorksheet)
        {
            var charts = resultWorksheet.HasCharts() ? resultWorksheet.GetCharts() : null;
            if (charts is not null)
            {
                foreach (var chart in charts.Charts)
                {
                    if (chart.IsPivotChart)
                    {
                        continue;
                    }

                    var series = chart.Series.ToList();
                    for (var seriesNumber = 0; seriesNumber < series.Count; seriesNumber++)
                    {
                        var chartSeries = series[seriesNumber];
                        var xResult = this.translator.TranslateChartValues(chartSeries.XValues);
                        var yResult = this.translator.TranslateChartValues(chartSeries.Values);
                        chart.Series[seriesNumber].XValues = xResult.FormulaResult;
                        chart.Series[seriesNumber].Values = yResult.FormulaResult;

                        if (xResult.IssueInvalidChartValueWarning || yResult.IssueInvalidChartValueWarning)
                        {
                            this.resultWorkbook.IssueInvalidChartSeriesWarning = true;
                            // The check keeps each worksheet name in the list only once, even when
                            // several series on it are invalid.
                            if (!this.resultWorkbook.InvalidChartSeriesWorksheetNames.Contains(resultWorksheet.Name))
                            {
                                this.resultWorkbook.InvalidChartSeriesWorksheetNames.Add(resultWorksheet.Name);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A snapshot of one formula cell: its position, its formula text and its hyperlink.
        /// </summary>
        private struct FormulaCache
        {
            public FormulaCache(IRange cell)
            {
                Row = cell.Row;
                Column = cell.Column;
                Formula = cell.Formula?.ToString();

                try
                {
                    // If reading the hyperlink throws, the exception is swallowed and the
                    // hyperlink is stored as null. The formula is still cached.
                    Hyperlink = cell.Hyperlink;
                }
                catch
                {
                    Hyperlink = null;
                }
            }

            public int Row { get; }
            public int Column { get; }

            public string Formula { get; }

            public Uri Hyperlink { get; }
        }

        /// <summary>
        /// A snapshot of a validation's two formula strings, together with the cell position used
        /// to find the validation again.
        /// </summary>
        private struct ValidationCache
        {
            public ValidationCache(Aspose.Cell cell)
            {
                Aspose.Cells.Validation validation = cell.Self.GetValidation();
                Row = cell.Row;
                Column = cell.Column;
                Formula1 = validation.Formula1;
                Formula2 = validation.Formula2;
            }

            /// <summary>
            /// This form takes the position separately, because the validation's areas use
            /// zero-based indexes while the cache stores the one-based cell position.
            /// </summary>
            public ValidationCache(int row, int column, Aspose.Cells.Validation validation)
            {
                Row = row;
                Column = column;
                Formula1 = validation.Formula1;
                Formula2 = validation.Formula2;
            }

            public int Row { get; }
            public int Column { get; }

            public string Formula1 { get; }

            public string Formula2 { get; }
        }

        /// <summary>
        /// One chart series' cached ranges. Together, the chart name and the series index identify
        /// the series when the ranges are restored.
        /// </summary>
        private struct ChartRangeCache
        {
            public ChartRangeCache(string chartName, int seriesNumber, string chartValues, string chartXValues)
            {
                ChartName = chartName;
                SeriesNumber = seriesNumber;
                ChartValues = chartValues;
                ChartXValues = chartXValues;
            }

            public string ChartName { get; }
            public int SeriesNumber { get; }

            public string ChartValues { get; }

            public string ChartXValues { get; }
        }
    }
}
