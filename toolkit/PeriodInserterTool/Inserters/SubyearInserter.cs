/*
 * InsertSubyears handles each standard worksheet present in the result workbook. It adds one
 * column per missing subyear through AddSubyearColumn and records each new period as a string.
 * Only after all columns exist does it extrapolate each recorded period from the same period a
 * year earlier. The periods are looked up again by their strings because every column insertion
 * moves columns and reloads the column manager.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using ToolkitUtilities;
using XlInterface;
using ColumnManagement = QuavaNix.ColumnManagement;

namespace PeriodInserterTool.Inserters
{
    /// <summary>
    /// Adds the subyear columns (quarters or halves) of the years after the model's last subyear up to a target year:
    /// each new subyear goes right after the one before it (after the fiscal year of a year's last subyear when that
    /// fiscal year follows it), takes the header rows of the same subyear a year before, and that column's working range extended to it.
    /// </summary>
    public class SubyearInserter : BasePeriodInserter
    {
        public SubyearInserter(LanvoraWorkbook originalWorkbook, LanvoraWorkbook resultWorkbook, WorkbookMetadataHelper metadataHelper)
            : base(originalWorkbook, resultWorkbook, metadataHelper)
        {
        }

        /// <summary>
        /// targetYear is inclusive; if it is not after the last subyear's year, no columns are
        /// added.
        /// </summary>
        public void InsertSubyears(int targetYear)
        {
            foreach (var worksheetName in MetadataHelper.StandardWorksheetNames)
            {
                if (!ResultWorkbook.WorksheetNames.Contains(worksheetName))
                {
                    continue;
                }

                var columnManager = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);
                // The last non-annual period in header order; a worksheet with only fiscal years
                // is skipped.
                var lastSubyear = columnManager.PeriodHeaders.Keys.LastOrDefault(p => !p.IsAnnual);
                if (lastSubyear == null)
                {
                    continue;
                }

                var addedPeriods = new List<string>();
                // Adding starts with the year after the last subyear, even if that year is
                // incomplete. For example, a last subyear in 2021 and a target of 2023 give
                // subyears 1 to 4 of 2022 and 2023 for quarters, eight columns.
                for (var year = lastSubyear.Year + 1; year <= targetYear; year++)
                {
                    for (var number = 1; number <= lastSubyear.PeriodsInYear; number++)
                    {
                        var newPeriod = new Period(year, lastSubyear.PeriodType, number);
                        AddSubyearColumn(columnManager, newPeriod);
                        addedPeriods.Add(newPeriod.PeriodString);
                    }

                    // A fiscal year added before its subyears (AnnualInserter) sums them only now that they are there
                    var fiscalYear = new Period(year, "FY").PeriodString;
                    // A fiscal year that already existed in the original workbook is not queued
                    // again.
                    if (columnManager.GetPeriodByIdentifierString(fiscalYear) != null && OriginalWorkbook.GetColumnManagerByWorksheet(worksheetName).GetPeriodByIdentifierString(fiscalYear) == null)
                    {
                        addedPeriods.Add(fiscalYear);
                    }
                }

                // Years are queued in ascending order, so each period's year-before source column
                // has already been extended before it is read.
                foreach (var periodString in addedPeriods)
                {
                    ExtrapolateSubyear(columnManager, periodString);
                }
            }
        }

        private void AddSubyearColumn(ColumnManagement.ColumnManager columnManager, Period newPeriod)
        {
            var headerRow = columnManager.StandardWorksheet.GetCommonColumnHeaderRange().Row;
            // After the previous insertion and Reload, this is the subyear added just before, so
            // new columns chain one after another.
            var previousSubyear = columnManager.PeriodHeaders.Keys.Last(p => !p.IsAnnual);
            var previousCell = columnManager.GetHeaderCellByPeriod(previousSubyear);
            var columnAfter = columnManager.GetPeriodByColumnNumber(previousCell.Column + 1);
            // If the previous subyear is the last of its year and the next column is that year's
            // fiscal year, the new column goes after the fiscal year. For example, after Q4 and
            // then FY of 2021 it goes after FY; in any other case it goes right after the previous
            // subyear.
            var insertAfter = previousSubyear.PeriodNumber == previousSubyear.PeriodsInYear && columnAfter != null && columnAfter.IsAnnual && columnAfter.Year == previousSubyear.Year
                ? columnManager.GetHeaderCellByPeriod(columnAfter).Column
                : previousCell.Column;

            columnManager.StandardWorksheet.Worksheet.InsertColumns(insertAfter + 1, 1);
            // Reload makes the manager see the shifted column positions before it looks up any
            // header.
            columnManager.Reload();

            // If no column exists for the same subyear a year earlier, the previous subyear is
            // used as the header source instead.
            var sameSubyearYearBefore = columnManager.GetPeriodByIdentifierString(new Period(newPeriod.Year - 1, newPeriod.PeriodType, newPeriod.PeriodNumber).PeriodString)
                                        ?? previousSubyear;
            // The source is rows 1 through the period header row of the source column.
            var sourceHeader = columnManager.GetHeaderCellByPeriod(sameSubyearYearBefore).ChangeRows(1, headerRow);
            var targetHeader = sourceHeader.ChangeColumns(insertAfter + 1);

            targetHeader.Paste(true, sourceHeader, false, false, false, false, false, false, false, false, false, false, false);
            // The copied header cell is overwritten with the new period's string, so the manager
            // identifies the column as the new period.
            targetHeader.Worksheet.GetCell(headerRow, insertAfter + 1).Value = newPeriod.PeriodString;
            targetHeader.Calculate();
            // A second Reload registers the new period under its header.
            columnManager.Reload();
        }

        private void ExtrapolateSubyear(ColumnManagement.ColumnManager columnManager, string periodString)
        {
            var newPeriod = columnManager.GetPeriodByIdentifierString(periodString);
            // Fiscal years are included here too; a period whose previous-year column is missing
            // is left unextended.
            var source = columnManager.GetPeriodByIdentifierString(new Period(newPeriod.Year - 1, newPeriod.PeriodType, newPeriod.PeriodNumber).PeriodString);
            if (source == null)
            {
                return;
            }

            var sourceColumn = columnManager.GetHeaderCellByPeriod(source).Column;
            // Only the working range of the source column, without scratch columns, is carried
            // across row by row into the new period's column.
            foreach (var cell in columnManager.StandardWorksheet.GetEntireWorkingRange(false).ChangeColumns(sourceColumn).GetCells())
            {
                ExtrapolateCellData(cell, newPeriod.GetRowCell(cell.Row), ResultWorkbook);
            }
        }
    }
}
