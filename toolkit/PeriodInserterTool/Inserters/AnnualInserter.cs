/*
 * Extends a workbook's annual periods up to a target fiscal year by adding one new column per
 * missing year on each standard worksheet and filling it from the previous year's column.
 * InsertAnnuals makes three passes over the same worksheet list, and the order matters. The first
 * pass inserts blank columns after the last period on each sheet. The second writes one header per
 * year, and on the Model sheet it also widens the named tables. The third copies each new column's
 * cells from the column one year earlier. The Summary Page counts its years separately, from its
 * own last period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using GardaNia;
using ToolkitUtilities;
using XlInterface;
using Construct = QuavaNix.Construct;
using ColumnManagement = QuavaNix.ColumnManagement;


namespace PeriodInserterTool.Inserters
{
    public class AnnualInserter : BasePeriodInserter
    {
        /// <summary>
        /// Builds the next header from the previous one: a previous header of "FY2024" gives
        /// RIGHT(...,4) = "2024", plus 1 gives 2025, so the result is "FY2025".
        /// </summary>
        private const string RelativeFyPeriodFormula = "=CONCATENATE(\"FY\",RIGHT({0},4)+1)";
        
        public AnnualInserter(LanvoraWorkbook originalWorkbook, LanvoraWorkbook resultWorkbook, WorkbookMetadataHelper metadataHelper)
            : base(originalWorkbook, resultWorkbook, metadataHelper)
        {

        }

        /// <summary>
        /// targetYear is inclusive. If the model ends at FY2023, a targetYear of 2026 adds 2024,
        /// 2025 and 2026. A targetYear equal to the last year adds nothing, and an earlier one
        /// gives Enumerable.Range a negative count, which throws.
        /// </summary>
        public void InsertAnnuals(int targetYear)
        {
            var modelLastPeriod = ((Construct.StandardWorksheet)OriginalWorkbook.Model).ColumnManager.PeriodHeaders.Keys.Last();
            var yearsToAdd = Enumerable.Range(modelLastPeriod.Year + 1, targetYear - modelLastPeriod.Year);
            // Stays empty when the original workbook has no Summary Page, so that sheet then gets
            // zero columns and no copied data.
            var summaryYearsToAdd = new List<int>();
            if (((Construct.LanvoraWorksheet) OriginalWorkbook.SummaryPage).Exists())
            {
                var summaryLastPeriod = ((Construct.StandardWorksheet)OriginalWorkbook.SummaryPage).ColumnManager.PeriodHeaders.Keys.Last();
                summaryYearsToAdd = Enumerable.Range(summaryLastPeriod.Year + 1, targetYear - summaryLastPeriod.Year).ToList();
            }
            var worksheetsToModify = MetadataHelper.StandardWorksheetNames;
            // A Summary Page whose last period is not annual is taken off the list, so it gets no
            // new columns, headers or data in any of the three passes.
            if (ResultWorkbook.WorksheetNames.Contains("Summary Page"))
            {
                var resultSummaryColumnManager = ResultWorkbook.GetColumnManagerByWorksheet("Summary Page");
                if (!SummaryPageUtilities.CheckIfLastPeriodIsAnnual(resultSummaryColumnManager))
                {
                    worksheetsToModify.Remove("Summary Page");
                }
            }

            //Add Columns
            foreach (var worksheetName in worksheetsToModify)
            {
                if (ResultWorkbook.WorksheetNames.Contains(worksheetName))
                {
                    var columnManager =
                        ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                    if (worksheetName == "Summary Page")
                    {
                        AddColumns(columnManager, summaryYearsToAdd.Count());
                    }
                    else
                    {
                        AddColumns(columnManager, yearsToAdd.Count());
                    }
                }
            }

            // Headers must be written only after every sheet has its blank columns. Each
            // AddAnnualHeaderCells call builds on the current last header, so one call per year in
            // ascending order fills the new columns left to right.
            foreach (var worksheetName in worksheetsToModify)
            {
                if (ResultWorkbook.WorksheetNames.Contains(worksheetName))
                {
                    var columnManager = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                    if (worksheetName == "Summary Page")
                    {
                        foreach (var year in summaryYearsToAdd)
                        {
                            AddAnnualHeaderCells(columnManager);
                        }
                    }
                    else
                    {
                        foreach (var year in yearsToAdd)
                        {
                            AddAnnualHeaderCells(columnManager);
                            if (worksheetName == "Model")
                            {
                                // Runs right after that year's header exists, because
                                // ExtendAnnualOwrTables takes the new last header as the table's
                                // new right edge.
                                ExtendAnnualOwrTables(year);
                            }
                        }
                    }
                }
            }

            // Data is copied only once all headers exist, because CreateCustomAddedAnnuals looks
            // up each new year's column by its annual header.
            foreach (var worksheetName in worksheetsToModify)
            {
                if (ResultWorkbook.WorksheetNames.Contains(worksheetName))
                {
                    var columnManager =
                        ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                    if (worksheetName == "Summary Page")
                    {
                        CreateCustomAddedAnnuals(columnManager, summaryYearsToAdd);
                    }
                    else
                    {
                        CreateCustomAddedAnnuals(columnManager, yearsToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts columnsToAdd columns immediately to the right of the last period header's
        /// column.
        /// </summary>
        private void AddColumns(ColumnManagement.ColumnManager columnManager, int columnsToAdd)
        {
            var headerRow = columnManager.StandardWorksheet.GetCommonColumnHeaderRange().Row;
            var headerCell = columnManager.PeriodHeaders.Keys.Last().GetRowCell(headerRow);
            columnManager.StandardWorksheet.Worksheet.InsertColumns(headerCell.Column + 1, columnsToAdd);
        }

        /// <summary>
        /// Copies rows 1 through the header row from the last period's column into the column to
        /// its right. It then overwrites that column's header with the FY formula that points at
        /// the previous header. The Reload afterwards makes the new column the last period, so the
        /// next call extends from it.
        /// </summary>
        private void AddAnnualHeaderCells(ColumnManagement.ColumnManager columnManager)
        {
            var headerRow = columnManager.StandardWorksheet.GetCommonColumnHeaderRange().Row;
            var headerCell = columnManager.PeriodHeaders.Keys.Last().GetRowCell(headerRow);

            var annualHeaderRange = headerCell.ChangeRows(1, headerCell.Row);
            var targetCell = annualHeaderRange.ChangeColumns(annualHeaderRange.Column + 1);

            targetCell.Paste(true, annualHeaderRange, false, false, false, false, false, false, false, false, false, false, false);

            headerCell.ChangeColumns(headerCell.Column+1).Formula = string.Format(RelativeFyPeriodFormula, headerCell.GetAddress(false, false, false, false));

            targetCell.Calculate();
            columnManager.Reload();
        }

        /// <summary>
        /// Given a set of years, this method will go through all annual columns in LanvoraWorkbook
        /// and attempt relative translation based on tool rules.
        /// </summary>
        private void CreateCustomAddedAnnuals(ColumnManagement.ColumnManager resultColumnManager, IEnumerable<int> yearsToAdd)
        {
            
            var resultColumns = resultColumnManager.PeriodHeaders.Keys;
            var sourceWorksheet = resultColumnManager.StandardWorksheet;

            // Years are processed in ascending order, so each year copies from the year-1 column,
            // which may itself have just been filled. First throws if no annual header exists for
            // year-1 or for the year itself.
            foreach (var yearToAdd in yearsToAdd)
            {
                // Row 5 is used only to get a cell in the year-1 column. The loop below then walks
                // every working-range cell in that column.
                var targetFyEdnRangeInModel = resultColumns.First(p => p.IsAnnual && p.Year == yearToAdd - 1).GetRowCell(5);

                foreach (var cell in sourceWorksheet.GetEntireWorkingRange(false).ChangeColumns(targetFyEdnRangeInModel.Column).GetCells())
                {
                    // Each source cell is written to the same row in the new year's column.
                    ExtrapolateCellData(cell,
                        resultColumns.First(p => p.IsAnnual && p.Year == yearToAdd).GetRowCell(cell.Row), ResultWorkbook);

                }
            }
        }

        /// <summary>
        /// Widens each named table to the Model's new last column. Apart from tb_EntireModel, it
        /// also pastes the table's slice of the year-1 column into the column to its right. It then
        /// moves the table's right border from the old last column to the new one.
        /// </summary>
        private void ExtendAnnualOwrTables(int yearToAdd)
        {
            var firstFyColumn = ((Construct.StandardWorksheet)ResultWorkbook.Model).ColumnManager.PeriodHeaders.Keys
                .First(p => p.IsAnnual && p.Year == yearToAdd - 1).GetRowCell(5);
            var lastFyColumn =
                ((Construct.StandardWorksheet)ResultWorkbook.Model).ColumnManager.PeriodHeaders.Keys.Last();
            // Store column numbers to reference when fixing borders 
            var originalLastFyColumn = firstFyColumn.Column;
            // Column of the header that AddAnnualHeaderCells has just created for yearToAdd.
            var newLastFyColumn = ((Construct.StandardWorksheet)ResultWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(lastFyColumn).Column;
           
            foreach (string tableName in tablesToFixBorders)
            {
                if (ResultWorkbook.NamesManager.NamedRangeExists(tableName))
                {
                    var owrTableName = ResultWorkbook.Workbook.GetRangeByName(tableName);
                    var owrTableNameAdaptedToFirstFyColumn = firstFyColumn.ChangeRows(owrTableName.Row, owrTableName.Row + owrTableName.RowsCount);
                    var pasteTarget = owrTableNameAdaptedToFirstFyColumn.ChangeColumns(owrTableNameAdaptedToFirstFyColumn.Column + 1);
                    // Redefines the name so it spans from column 1 to the new last column, keeping
                    // the table's rows.
                    var updatedOwrToLastFyColumn = owrTableName.ChangeColumns(1, newLastFyColumn);
                        
                    ResultWorkbook.Workbook.AddName(tableName, updatedOwrToLastFyColumn, true);
                    
                    // tb_EntireModel only has its name and borders extended. Its contents are not
                    // pasted, because the per-year data copy fills the whole column later.
                    if (tableName != "tb_EntireModel")
                    {
                        pasteTarget.Paste(true, owrTableNameAdaptedToFirstFyColumn, false, false, false, false, false, false, false, false, false, false, false);
                    }

                    FixOwrTableBorders(owrTableName, originalLastFyColumn, newLastFyColumn);
                }
            }
        }
        
        /// <summary>
        /// Right borders are edited over the table's own rows only: the old edge is cleared on
        /// originalLastFyColumn and a thin right edge is drawn on newLastFyColumn.
        /// </summary>
        private void FixOwrTableBorders(IRange owrTable, int originalLastFyColumn, int newLastFyColumn)
        {
            ((Construct.LanvoraWorksheet)ResultWorkbook.Model).Worksheet
                .GetRange(owrTable.Row, originalLastFyColumn, owrTable.Row + owrTable.RowsCount - 1, originalLastFyColumn)
                .RemoveBorders(BorderIndex.EdgeRight);

            ((Construct.LanvoraWorksheet)ResultWorkbook.Model).Worksheet
                .GetRange(owrTable.Row, newLastFyColumn, owrTable.Row + owrTable.RowsCount - 1, newLastFyColumn)
                .ApplyBorder(BorderIndex.EdgeRight, LineWeightStyle.Thin, ColorLibrary.LanvoraDefaultMisc.DefaultBorderColor);
        }

    }
}
