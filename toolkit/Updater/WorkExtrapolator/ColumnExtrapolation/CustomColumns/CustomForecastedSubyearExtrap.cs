/*
 * Inserts forecast subyear columns that exist only in the custom workbook into the result
 * workbook, then decides row by row what each new cell should hold. The constructor fixes the
 * sorted prior subyear set, reads the added subyears from the Model worksheet's detected changes
 * and groups them by year. ExtrapolateAllRows inserts the columns into each diffed standard
 * worksheet and into undiffed supplemental worksheets, using Model as their header source. It
 * sends each row that has a company-specific name through HandleRow, and finally extends two named
 * tables and the summary page. Row handlers take the custom cell, derive a value from the new
 * workbook's comparable or annual cell, or keep a hardcode, and each outcome is added to the
 * shared Resolutions collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using ToolkitUtilities;
using XlInterface;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CellResolutions;

namespace Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns
{
  public class CustomForecastedSubyearExtrap : CustomColumnExtrap
  {
    #region General

    /// <summary>
    /// Added subyears split into runs that share a year, built once by GroupPeriodSets; each inner
    /// list is resolved as one set and gets its own next annual period.
    /// </summary>
    List<List<Period>> CustomAddedForecastPeriodSets { get; } = new();
    /// <summary>
    /// Header formulas queued by ExtrapolateHeaderCellData and converted by AddFormulas once a
    /// worksheet's columns are in place; the list is never cleared, so it keeps growing across
    /// worksheets.
    /// </summary>
    List<FormulaToConvert> FormulasToConvert { get; } = new();

    public CustomForecastedSubyearExtrap(UpdaterWorkbookContainer workbookContainer, ConflictCellsHelper conflictCellsHelper,
      Resolutions resolutions, PeriodCollectionsHelper periodCollectionsHelper, CustomWorkbookDetectedChanges customChanges, bool preserveDrivers)
      : base(workbookContainer,conflictCellsHelper, resolutions, periodCollectionsHelper, customChanges, preserveDrivers)
    {
      // The prior subyear set comes from the base class and is based on the Model worksheet's
      // period headers in the result workbook; an empty set later sends rows to the custom-cell or
      // no-comparable paths instead of extrapolation.
      var priorSubyearSet = GetPriorSubyearSet(true, OriginalWorkbook.MrqPeriod, NewMrqPeriod, PeriodCollectionsHelper.OriginalPeriods,
        PeriodCollectionsHelper.CustomPeriods, PeriodCollectionsHelper.NewPeriods,
        ResultWorkbook.GetColumnManagerByWorksheet("Model").PeriodHeaders.Keys.ToList() );
      // Period ordering comes from Period's own comparison, so the stored set is in ascending
      // period order.
      priorSubyearSet.Sort();
      PriorSubyearSet = priorSubyearSet;

      // Only the Model worksheet's added subyears are read, and the same list is used for every
      // worksheet, including supplemental ones.
      CustomAddedForecastSubyears = CustomChanges.WorksheetDetectedChanges["Model"].AddedCustomOnlySubyearForecastedColumns.Keys;

      // Must run after CustomAddedForecastSubyears is assigned, since grouping reads it.
      GroupPeriodSets();
    }
    #endregion



    List<Period> PriorSubyearSet { get; } = new();
    public IEnumerable<Period> CustomAddedForecastSubyears { get; }

    /// <summary>
    /// Entry point: updatedRowNames is keyed by worksheet name and must hold an entry for every
    /// diffed worksheet and for "Model", or the dictionary lookup throws.
    /// </summary>
    public void ExtrapolateAllRows(Dictionary<string, List<string>> updatedRowNames, Utilities.RowNamesMapper rowNamesMapper)
    {
      foreach (var worksheetName in CustomChanges.StandardWorksheetsDiffed)
      {
        // Diffed worksheets missing from the result workbook are skipped entirely: no columns are
        // inserted and no rows are resolved.
        if (!ResultWorkbook.HasWorksheet(worksheetName))
        {
          continue;
        }

        var modelCustomAddedForecastSubyears = CustomAddedForecastSubyears;

        if (modelCustomAddedForecastSubyears == null)
        {
          continue;
        }

        // Columns must exist before rows are handled, because row handlers look up result cells by
        // the newly added periods.
        var resultWorksheet = GetAndInsertCustomAddedForecastSubyearsToResultWorksheet(worksheetName);

        foreach (var row in resultWorksheet.GetFutureWorkingRange(true).EnumerableRows)
        {
          var rowName = resultWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
          if (string.IsNullOrEmpty(rowName))
          {
            continue;
          }
          // Rows are matched by their common name when the mapper knows one, otherwise by the
          // result workbook's own name, so lookups in the other workbooks use the shared
          // identifier.
          HandleRow(rowNamesMapper.GetCommonRowNameByResultName(rowName) ?? rowName, resultWorksheet,
            updatedRowNames[worksheetName], CustomChanges.WorksheetDetectedChanges[worksheetName],
            modelCustomAddedForecastSubyears);
        }
      }

      // Supplemental worksheets that were not diffed have no change data of their own, so they
      // borrow Model's header cells, updated row names and detected changes.
      foreach (var standardSupplementalWorksheet in ResultWorkbook.StandardSupplementalWorksheets.Values)
      {
        if (!CustomChanges.StandardWorksheetsDiffed.Contains(standardSupplementalWorksheet.Name))
        {
          GetAndInsertCustomAddedForecastSubyearsToResultWorksheet(standardSupplementalWorksheet.Name, "Model");
          var modelCustomAddedForecastSubyears = CustomAddedForecastSubyears;
          foreach (var row in standardSupplementalWorksheet.GetFutureWorkingRange(true).EnumerableRows)
          {
            var rowName = standardSupplementalWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
            if (string.IsNullOrEmpty(rowName))
            {
              continue;
            }
            HandleRow(rowNamesMapper.GetCommonRowNameByResultName(rowName) ?? rowName, standardSupplementalWorksheet, updatedRowNames["Model"],
              CustomChanges.WorksheetDetectedChanges["Model"], modelCustomAddedForecastSubyears);
          }
        }
      }

      // Runs once after all worksheets, so the tables and summary page see every inserted column.
      ExtrapolateToSpecificRanges();
    }

    #region Core 

    /// <summary>
    /// Builds the resolution when the new workbook's comparable cell is followed. A formula, or an
    /// empty value under any method other than Annual, is taken from the comparable as is;
    /// otherwise the value is derived from the new workbook's annual cell.
    /// </summary>
    internal CellResolution HandleNewMergeDecision(ResultIndexedCell resultTarget, OriginalIndexedCell originalComparable, CustomIndexedCell customTarget,
      NewIndexedCell newComparable, UpdaterIndexedCell formattingSource, LanvoraWorkbookExtensions.SubyearExtrapolation extrapolationMethod, string rowName,
      Period annualPeriod, bool wasConflcit)
    {
      if (newComparable.Cell.HasFormula || (newComparable.Cell.Value == null && extrapolationMethod != LanvoraWorkbookExtensions.SubyearExtrapolation.Annual))
      {
        // The comparable cell is passed as both source and comparable, so the result is based on
        // the new workbook's cell.
        return Resolutions.ResolutionFactory.Create(resultTarget, newComparable, originalComparable, customTarget, newComparable, formattingSource, null, null, wasConflcit);
      }

      // A NaN annual value means no usable number, which leads to the else branch below.
      var annualValue = NewWorkbook.GetCell(rowName, annualPeriod).GetCellDoubleValue();
      if (!double.IsNaN(annualValue))
      {
        double newSubyearValue;
        CellComment cellComment;
        switch (extrapolationMethod)
        {
          case LanvoraWorkbookExtensions.SubyearExtrapolation.Flows:
            // Flows copies the annual value unchanged into each subyear.
            newSubyearValue = annualValue;
            break;
          case LanvoraWorkbookExtensions.SubyearExtrapolation.Even:
            // Even splits the annual value across the group: if GetSubyearsInGroup gives 4 for the
            // column's period type, an annual 400 yields 100 per subyear.
            var subyearsInGroup = (resultTarget.Column as Period).PeriodType.GetSubyearsInGroup();
            newSubyearValue = annualValue / subyearsInGroup;
            break;
          case LanvoraWorkbookExtensions.SubyearExtrapolation.Annual:
            // Annual, and any method not listed, cannot be derived here, so the cell is flagged
            // with a comment saying it must be updated by hand.
            return Resolutions.ResolutionFactory.Create(resultTarget, newComparable, originalComparable, customTarget, newComparable, formattingSource, null,
              CellComments.CellValueMustBeUpdatedManually, wasConflcit, true);
          default:
            return Resolutions.ResolutionFactory.Create(resultTarget, newComparable, originalComparable, customTarget, newComparable, formattingSource, null,
              CellComments.CellValueMustBeUpdatedManually, wasConflcit, true);
        }

        cellComment = new CellComments().ValueDerivedFromAnnualPeriodInNewWorkbook(annualPeriod.ToString());

        // The derived number is passed as an explicit value, with the comment naming the annual
        // period it came from.
        return Resolutions.ResolutionFactory.Create(resultTarget, newComparable,
          originalComparable, customTarget, newComparable, formattingSource, null,
          cellComment, wasConflcit, false, newSubyearValue);
      }
      else
      {
        // With no annual number, the manual-update comment is added only when IsHardcode holds for
        // the comparable.
        return Resolutions.ResolutionFactory.Create(resultTarget, newComparable, originalComparable, customTarget, newComparable, formattingSource, null,
          IsHardcode(newComparable) ? CellComments.CellHasNoValueOrAnnualValueInNewWorkbook : null, wasConflcit, true);
      }
    }

    /// <summary>
    /// Resolves a non-Lanvora-added row's cell from its merge decision: Custom keeps the custom
    /// cell, New defers to HandleNewMergeDecision, and any other decision is handled as a conflict.
    /// </summary>
    internal CellResolution HandleMergeDecision(MergeDecision mergeDecision, ResultIndexedCell resultIndexedCell, 
      OriginalIndexedCell originalComparable, CustomIndexedCell customTarget, NewIndexedCell newComparable,
      UpdaterIndexedCell formattingSource, LanvoraWorkbookExtensions.SubyearExtrapolation extrapolationMethod, Period annualPeriod)
    {
      if (mergeDecision.Equals(MergeDecision.Custom))
      {
        return Resolutions.ResolutionFactory.Create(resultIndexedCell, customTarget, originalComparable, customTarget, newComparable);
      }
      if (mergeDecision.Equals(MergeDecision.New))
      {
        return HandleNewMergeDecision(resultIndexedCell, originalComparable, customTarget, newComparable, formattingSource, extrapolationMethod, resultIndexedCell.RowName, annualPeriod, false);
      }

      // The conflict is first checked through the base formula-conflict handling, using the new
      // workbook's cell at the original comparable's index.
      var conflictCellResolution = HandleConflictFormulaCellResolution(NewWorkbook.GetIndexedCell(originalComparable.IndexedCell), customTarget,
        resultIndexedCell, originalComparable);

      if (conflictCellResolution.TakingCustom)
      {
        return conflictCellResolution;
      }

      // When the conflict does not take custom, the new-side logic runs with wasConflict set so
      // the resolution records that a conflict occurred.
      return HandleNewMergeDecision(resultIndexedCell, originalComparable, customTarget, newComparable, formattingSource,
        extrapolationMethod, resultIndexedCell.RowName, annualPeriod, true);
    }

    /// <summary>
    /// Routes a row by precedence: rows updated in the new workbook are extrapolated, rows the
    /// custom user added or named keep their custom cells, and rows named only in the new workbook
    /// go to the Lanvora-added path. Rows matching none of these get no resolution here.
    /// </summary>
    private void HandleRow(string sharedRowName, StandardWorksheet resultWorksheet, List<string> updatedRowNames, CustomWorksheetDetectedChanges customChanges, IEnumerable<Period> customAddedForecastSubyears)
    {


      if (updatedRowNames.Contains(sharedRowName))
      {
        HandleUpdatedRow(sharedRowName, PriorSubyearSet, CustomAddedForecastPeriodSets, customAddedForecastSubyears);
      }
      else if (customChanges.AddedRows.Values.Any(r => r.RowName == sharedRowName) || CustomWorkbook.NamesManager.NamedRangeExists(sharedRowName))
      {
        TakeCustomCell(sharedRowName, customAddedForecastSubyears);
      }
      else if (NewWorkbook.NamesManager.NamedRangeExists(sharedRowName) && !CustomWorkbook.NamesManager.NamedRangeExists(sharedRowName))
      {
        /* rows that are CA-added that ARE NOT added by a custom user */
        HandleLanvoraAddedRow(sharedRowName, PriorSubyearSet, CustomAddedForecastPeriodSets, customAddedForecastSubyears,
          resultWorksheet.ColumnManager);
      }
    }

    /// <summary>
    /// Extends the consensus-estimate and stock-price tables, which are not handled by the per-row
    /// loop over the working range.
    /// </summary>
    private void HandleTablesOutOfWorkingRange(IEnumerable<Period> modelCustomAddedForecastSubyears)
    {
      ExtrapolateTablesOutOfWorkingRange("tb_ConsensusEstimate", modelCustomAddedForecastSubyears);
      ExtrapolateTablesOutOfWorkingRange("tb_StockPrice", modelCustomAddedForecastSubyears);
    }

    private void HandleUpdatedRow(string sharedRowName, List<Period> priorSubyearSet, List<List<Period>> customAddedForecastPeriodSet, IEnumerable<Period> customAddedForecastSubyears)
    {
      // Extrapolation needs prior subyears to compare against; without them the custom cells are
      // kept as they are.
      if (priorSubyearSet.Any())
      {
        ExtrapolateRow(sharedRowName, priorSubyearSet, customAddedForecastPeriodSet);
      }
      else
      {
        TakeCustomCell(sharedRowName, customAddedForecastSubyears);
      }
    }

    /// <summary>
    /// Resolves a row that exists in the new workbook but not in the custom one, and also writes
    /// the fiscal-year cell after each period set.
    /// </summary>
    private void HandleLanvoraAddedRow(string sharedRowName, List<Period> priorSubyearSet, List<List<Period>> customAddedForecastPeriodSets, IEnumerable<Period> customAddedForecastSubyears, ColumnManager resultColumnManager )
    {
      /* THESE REWS EITHER HAVE PRIOR SUBYEARS SET OR THEY DON'T */

      if (priorSubyearSet.Any())
      {
        // The row's extrapolation method is chosen once from the prior set and its following
        // annual period, then reused for every added subyear.
        var nextAnnual = GetNextAnnual(priorSubyearSet);
        var rowSubyearMethod = GetRowSubyearMethod(sharedRowName, nextAnnual, priorSubyearSet, ResultWorkbook);
        foreach (var targetPeriodSet in customAddedForecastPeriodSets)
        {
          foreach (var addedPeriod in targetPeriodSet)
          {
            Resolutions.Add(UpdateAddedSubyears(priorSubyearSet, sharedRowName, rowSubyearMethod, addedPeriod, targetPeriodSet, true));
          }
          // Runs after the set's subyear resolutions are added, for the annual period that follows
          // the last subyear of the set.
          UpdateLanvoraAddedRowFyCell(targetPeriodSet.Last().GetNextAnnualPeriod(), sharedRowName, resultColumnManager);
        }
      }
      else if (!sharedRowName.Contains("Section_") && !sharedRowName.Contains("Blank_"))
      {
        // Section and blank rows are left alone; other rows keep their result value and are
        // flagged as having no comparable periods.
        HandleLanvoraAddedRowsWithoutComparablePeriods(sharedRowName, customAddedForecastSubyears);
      }
    }

    /// <summary>
    /// Gives a Lanvora-added row's fiscal-year cell the formula source already resolved for its
    /// year-relative comparable. This applies only when that comparable has a resolution, lies
    /// after the new MRQ, has non-annual headers in its year and resolves from a formula cell.
    /// </summary>
    private void UpdateLanvoraAddedRowFyCell(Period fiscalYear, string rowName, ColumnManager resultColumnManager)
    {
      var comparablePeriod = resultColumnManager.GetRelativePeriod(PeriodRelation.Year, fiscalYear);
      var comparableCellIndex = new WorkbookDiffer.Constructs.CellIndex(rowName, comparablePeriod);
      // True when the result worksheet has at least one subyear header in the comparable period's
      // year.
      var quarterlyIsComparableNotHistoricalNotAnnual = resultColumnManager.PeriodHeaders.Keys.Any(p => !p.IsAnnual && p.Year == comparablePeriod.Year);
      
      if (Resolutions.Contains(comparableCellIndex) && quarterlyIsComparableNotHistoricalNotAnnual && comparablePeriod > NewMrqPeriod) 
      {
        var sourceCell = Resolutions[comparableCellIndex].SourceIndexedCell;
        if (sourceCell.Cell != null && sourceCell.Cell.HasFormula)
        {
          Resolutions.Add(Resolutions.ResolutionFactory.Create(ResultWorkbook.GetIndexedCell(rowName, fiscalYear), sourceCell, null, CustomWorkbook.GetIndexedCell(rowName, fiscalYear)));
        }
      }
    }


    #endregion

    #region Helpers

    /// <summary>
    /// Fills every row of the summary page's future working range for each added period. A formula
    /// is converted from the cell in the year-relative period's column into the new period's
    /// column, and formatting and comments are copied across.
    /// </summary>
    private void ExtrapolateToSummaryPage(IEnumerable<Period> modelCustomAddedForecastSubyears)
    {
      var resultSummaryPage = ResultWorkbook.SummaryPage;

      foreach (var row in resultSummaryPage.GetFutureWorkingRange(true).EnumerableRows)
      {
        foreach (var addedPeriod in modelCustomAddedForecastSubyears)
        {
          // Despite its name, this cell is read from the result summary page at the column given
          // by the year-relative period.
          var customSummaryCell = resultSummaryPage.Worksheet.GetCell(row.Row, resultSummaryPage.ColumnManager.GetRelativePeriod( PeriodRelation.Year, addedPeriod).GetRowCell(5).Column);
          var resultSummaryCell = resultSummaryPage.Worksheet.GetCell(row.Row, resultSummaryPage.ColumnManager.GetHeaderCellByPeriod(addedPeriod).Column);

          if (customSummaryCell.HasFormula)
          {
            new FormulaToConvert(resultSummaryCell, customSummaryCell, ResultWorkbook, ResultWorkbook).Convert();
          }

          Utilities.CellCommentHandler.DuplicateFormattingAndComments(resultSummaryCell, customSummaryCell, true);
        }
      }
    }

    /// <summary>
    /// Adds a resolution for each added subyear that copies the custom workbook's cell, passing it
    /// as both the source and the custom cell.
    /// </summary>
    private void TakeCustomCell(string rowName, IEnumerable<Period> customAddedForecastSubyears)
    {
      foreach (var newSubperiod in customAddedForecastSubyears)
      {
        var customDataIndex = CustomWorkbook.GetIndexedCell(rowName, newSubperiod);
        Resolutions.Add(Resolutions.ResolutionFactory.Create(ResultWorkbook.GetIndexedCell(rowName, newSubperiod), customDataIndex, null,
          customDataIndex));
      }
    }

    /// <summary>
    /// The result cell is both target and source, so its current content is kept, while the new
    /// workbook's cell is passed as the comparable alongside the NoComparablePeriodsFound comment.
    /// </summary>
    private void HandleLanvoraAddedRowsWithoutComparablePeriods(string rowName, IEnumerable<Period> customAddedForecastSubyears)
    {
      foreach (var period in customAddedForecastSubyears)
      {
        var resultHardcode = ResultWorkbook.GetIndexedCell(rowName, period);
        Resolutions.Add(Resolutions.ResolutionFactory.Create(resultHardcode, resultHardcode, null, null, NewWorkbook.GetIndexedCell(rowName, period),
          null, null, CellComments.NoComparablePeriodsFound, false, true));
      }
    }

    /// <summary>
    /// Splits added subyears into runs of equal Year in the order the keys enumerate, so Q3 2024,
    /// Q4 2024, Q1 2025 gives two sets: [Q3, Q4] and [Q1]. A year that shows up again after another
    /// year starts a new set, and no added subyears gives no sets.
    /// </summary>
    private void GroupPeriodSets()
    {
      var modelCustomAddedForecastSubyears = CustomAddedForecastSubyears.ToList();
      
      if (modelCustomAddedForecastSubyears.Any())
      {
        var addedSubyearsSet = new List<Period>();
        var year = modelCustomAddedForecastSubyears.First().Year;

        foreach (var addedSubyear in modelCustomAddedForecastSubyears)
        {
          if (addedSubyear.Year == year)
          {
            addedSubyearsSet.Add(addedSubyear);
          }
          else
          {
            // A copy is stored because the working list is cleared and reused for the next year.
            CustomAddedForecastPeriodSets.Add(new List<Period>(addedSubyearsSet));
            addedSubyearsSet.Clear();
            addedSubyearsSet.Add(addedSubyear);
            year = addedSubyear.Year;
          }
        }
        // Flushes the last run, which the loop never closes.
        CustomAddedForecastPeriodSets.Add(new List<Period>(addedSubyearsSet));
      }
    }


    /// <summary>
    /// Inserts one result column per added subyear, fills its header rows from the custom
    /// worksheet, then recalculates, syncs periods and converts queued formulas.
    /// sourceWorksheetName lets supplemental worksheets copy headers from Model. No columns are
    /// inserted if either worksheet is missing.
    /// </summary>
    private StandardWorksheet GetAndInsertCustomAddedForecastSubyearsToResultWorksheet(string targetWorksheetName, string sourceWorksheetName = null)
    {
      var isModelWorksheet = targetWorksheetName.Equals("Model");
      if (sourceWorksheetName == null)
      {
        sourceWorksheetName = targetWorksheetName;
      }

      var targetColumnManager = ResultWorkbook.GetColumnManagerByWorksheet(targetWorksheetName);
      var resultWorksheet = ResultWorkbook.GetStandardWorksheet(targetWorksheetName);
      var sourceWorksheet = CustomWorkbook.GetStandardWorksheet(sourceWorksheetName)?.Worksheet;

      if (resultWorksheet != null && sourceWorksheet != null)
      {
        var periodHeaderRow = resultWorksheet.GetCommonColumnHeaderRange().Row;

        foreach (var addedSubyear in CustomAddedForecastSubyears)
        {
          // The new column goes just before the first header period later than the added subyear;
          // First throws if there is no later header.
          var lastPriorPeriod = targetColumnManager.PeriodHeaders.Keys.First(p => p > addedSubyear);
          var newlyInsertedColumnNumber = targetColumnManager.GetHeaderCellByPeriod(lastPriorPeriod).Column;
          // In annual-grouped layouts the column instead goes right after the last earlier subyear
          // of the same period type. The manager is reloaded first so earlier insertions are
          // reflected.
          if (CustomWorkbook.IsAnnualGrouped)
          {
            targetColumnManager.Reload();
            lastPriorPeriod = targetColumnManager.PeriodHeaders.Keys.Last(p => p < addedSubyear && !p.IsAnnual && p.PeriodType == addedSubyear.PeriodType);
            newlyInsertedColumnNumber = targetColumnManager.GetHeaderCellByPeriod(lastPriorPeriod).Column +1;
          }
          resultWorksheet.Worksheet.InsertColumn(newlyInsertedColumnNumber);
          // The header block spans from row 1 down to the period header row of the new column.
          var headerRange = resultWorksheet.Worksheet.GetRange(1, newlyInsertedColumnNumber, periodHeaderRow, newlyInsertedColumnNumber);

          foreach (var resultCell in headerRange.GetCells())
          {
            // The source column is the one that the added subyear reports through GetRowCell(5),
            // read in the custom worksheet.
            var sourceCell = sourceWorksheet.GetCell(resultCell.Row, addedSubyear.GetRowCell(5).Column);
            ExtrapolateHeaderCellData(sourceCell, resultCell, addedSubyear, periodHeaderRow);
          }
          if (isModelWorksheet)
          {
            // The summary page gets a matching column at the same number only while the Model
            // worksheet is being processed.
            ExtrapolateSummaryPageHeaderCells(newlyInsertedColumnNumber, addedSubyear.ToString());
          }
        }
      }

      // Recalculation and period syncing come before formula conversion, so the queued formulas
      // are converted once the worksheet's added periods are synced.
      ResultWorkbook.Workbook.Application.Calculate();
      if (ResultWorkbook.HasWorksheet(targetWorksheetName))
      {
        ResultWorkbook.SyncWorksheetPeriods(targetWorksheetName);
      }

      AddFormulas();
      return resultWorksheet;
    }

    /// <summary>
    /// Adds a summary page column at the given number, labels its header row with the new period,
    /// and fills the rows above from the column at the new workbook's MRQ column number. Formulas
    /// are copied as text and are not converted.
    /// </summary>
    private void ExtrapolateSummaryPageHeaderCells(int newlyInsertedColumnNumber, string newPeriod)
    {
      var resultSummaryPage = ResultWorkbook.SummaryPage.Worksheet;
      if (resultSummaryPage == null)
      {
        return;
      }
      
      resultSummaryPage.InsertColumn(newlyInsertedColumnNumber);
      var headerRow = ResultWorkbook.Workbook.GetRangeByName("SP_Common_ColumnHeader").Row;
      var headerRange = resultSummaryPage.GetRange(1, newlyInsertedColumnNumber, headerRow, newlyInsertedColumnNumber);

      foreach (var resultCell in headerRange.GetCells())
      {
        var customSummaryCell = resultSummaryPage.GetCell(resultCell.Row, NewWorkbook.Meta.MrqColumnNumber);
        if (resultCell.Row == headerRow)
        {
          // The header cell is cleared before the period label is written into it.
          resultCell.ClearContents(false);
          resultCell.Value = newPeriod;
        }
        else if (customSummaryCell.HasFormula)
        {
          resultCell.Formula = customSummaryCell.Formula;
        }
        else
        {
          resultCell.Value = customSummaryCell.Value;
        }
        Utilities.CellCommentHandler.DuplicateFormattingAndComments(resultCell, customSummaryCell, false);

      }
      ResultWorkbook.SyncSummaryPagePeriods();
    }

    /// <summary>
    /// Formatting and comments are copied first, then the content: the period label goes on the
    /// header row, a formula is queued for conversion from custom to result references, and any
    /// other value is copied directly.
    /// </summary>
    private void ExtrapolateHeaderCellData(IRange sourceCell, IRange targetCell, Period addedPeriod, int periodHeaderRow)
    {
      Utilities.CellCommentHandler.DuplicateFormattingAndComments(targetCell, sourceCell, false);

      if (targetCell.Row == periodHeaderRow)
      {
        targetCell.Value = addedPeriod.ToString();
      }
      else if (sourceCell.HasFormula)
      {
        FormulasToConvert.Add(new FormulaToConvert(targetCell, sourceCell, CustomWorkbook, ResultWorkbook));
      }
      else
      {
        targetCell.Value = sourceCell.Value;
      }
    }

    private void AddFormulas()
    {
      foreach (var formula in FormulasToConvert)
      {
        formula.Convert();
      }
    }

    /// <summary>
    /// Resolves an updated row's added subyears from the merge decision between original, custom
    /// and new comparables; unlike the Lanvora-added path it writes no fiscal-year cells.
    /// </summary>
    private void ExtrapolateRow(string rowName, List<Period> priorSubyearSet, List<List<Period>> customAddedForecastPeriodSet)
    {
      var nextAnnual = GetNextAnnual(priorSubyearSet);
      var rowSubyearMethod = GetRowSubyearMethod(rowName, nextAnnual, priorSubyearSet, ResultWorkbook);
      foreach (var targetPeriodSet in customAddedForecastPeriodSet)
      {
        foreach (var period in targetPeriodSet)
        {
          Resolutions.Add(UpdateAddedSubyears(priorSubyearSet, rowName, rowSubyearMethod, period, targetPeriodSet, false));
        }
      }
    }

    /// <summary>
    /// Gathers the comparable cells for one added subyear and resolves it. The comparable period
    /// comes from GetComparablePeriod using the prior set and the result MRQ, and the annual period
    /// is the one after the target's set.
    /// </summary>
    private CellResolution UpdateAddedSubyears(List<Period> priorSubyearSet, string rowName, LanvoraWorkbookExtensions.SubyearExtrapolation extrapolationMethod,
      Period targetPeriod, List<Period> targetPeriodSet, bool isNewRowLanvoraAdded)
    {
      var comparablePeriod = GetComparablePeriod(targetPeriod, targetPeriodSet, priorSubyearSet, ResultWorkbook.MrqPeriod);
      var annualPeriod = GetNextAnnual(targetPeriodSet);
      var newPeriodComparable = NewWorkbook.GetIndexedCell(rowName, comparablePeriod);
      var originalPeriodComparable = OriginalWorkbook.GetIndexedCell(rowName, comparablePeriod);
      var customData = CustomWorkbook.GetIndexedCell(rowName, targetPeriod);

      // Lanvora-added rows have no custom history to merge, so they always follow the new
      // workbook, formatted like the result's comparable cell.
      if (isNewRowLanvoraAdded)
      {
        var resultIndexedCell = ResultWorkbook.GetIndexedCell(rowName, targetPeriod);
        var resultComparable = ResultWorkbook.GetIndexedCell(rowName, comparablePeriod);
        return HandleNewMergeDecision(resultIndexedCell, originalPeriodComparable, customData, newPeriodComparable, resultComparable,
          extrapolationMethod, rowName, annualPeriod, false);
      }
      else
      {
        // Other rows go through the merge decision, with the custom target cell as the formatting
        // source.
        var mergeDecision = GetMergeDecision(originalPeriodComparable, customData, newPeriodComparable, PreserveDrivers);
        return HandleMergeDecision(mergeDecision, ResultWorkbook.GetIndexedCell(rowName, targetPeriod), originalPeriodComparable, customData,
          newPeriodComparable, customData, extrapolationMethod, annualPeriod);
      }
    }

    /// <summary>
    /// Extends the two tables and, when the result workbook has a summary worksheet, the summary
    /// page rows.
    /// </summary>
    private void ExtrapolateToSpecificRanges()
    {
      var modelCustomAddedForecastSubyears = CustomAddedForecastSubyears;
      
      if (modelCustomAddedForecastSubyears == null)
      {
        return;
      }

      HandleTablesOutOfWorkingRange(modelCustomAddedForecastSubyears);
      
      if (ResultWorkbook.SummaryPage.Worksheet != null)
      {
        ExtrapolateToSummaryPage(modelCustomAddedForecastSubyears);
      }
    }
    #endregion
  }
}
