/*
 * Builds spreadsheet formula text for the rows and periods of a model workbook, and edits the
 * workbook's layout by inserting, naming, moving, formatting and filling rows. Formula helpers
 * resolve named rows through the workbook and map column numbers to periods with the Model sheet's
 * ColumnManager. They return text that either gets a leading "=" (the ...Formula variants) or is
 * meant to be embedded in a larger formula (the ...String variants), and most return null when a
 * name, period or sub-period can't be resolved. Row edits all end in the worksheet-and-row-number
 * ModifyRow overload, which applies each supplied option in a fixed order and writes forecast
 * values last. In quarter-layout models, quarter or half columns are left out of forecast writes
 * depending on a flag that many methods pass through.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Castle.Core.Internal;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using GardaNia;
using ResearchUtilities.Format;
using ResearchUtilities.Operations.Constructs;
using ResearchUtilities.WorkingRangeFormulas;
using ResearchUtilities.WorkingRangeFormulas.Constructs;

namespace ResearchUtilities
{
    /// <summary>
    /// Both fields come from the one LanvoraWorkbook given to the constructor. Nearly every period
    /// lookup casts lanvoraWorkbook.Model to StandardWorksheet to reach its ColumnManager, so these
    /// methods expect Model to be one.
    /// </summary>
    public class TemplateModificationTools
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Captured once in the constructor from lanvoraWorkbook.Workbook. Some methods read this
        /// field and others go through lanvoraWorkbook.Workbook directly.
        /// </summary>
        private readonly IWorkbook workbook;

        public TemplateModificationTools(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            workbook = lanvoraWorkbook.Workbook;
        }

        /// <summary>
        /// Returns the value of the EOP balance minus the sum of all continuous rows in that column up to and including the specified starting row.
        /// </summary>
        /// <param name="worksheet">The worksheet the balance is on.</param>
        /// <param name="rowNameForCell">The beginning row of the zero sum (this goes on the minuend side of the formula).</param>
        /// <param name="column">The column to calculate the zero sum for.</param>
        /// <param name="sumStartRow">The first row of the range to sum (this goes on the subtrahend side of the formula).</param>
        /// <param name="sumEndRow">The last row of the range to sum (this goes on the subtrahend side of the formula).</param>
        /// <returns>The entire formula that zeros out an EOP balance excluding Other..</returns>
        public string GetCellMinusSumInColumnFormula(IWorksheet worksheet, string rowNameForCell, int column, int sumStartRow, int sumEndRow)
        {
            // Only the named range's row matters: ChangeColumns moves it to the requested column,
            // so the minuend is the single cell at that row and column. Example: a name on row 40
            // with column 7 and sum rows 30 to 38 gives roughly =G40-SUM(G30:G38).
            var entireBalanceRange = worksheet.Workbook.GetRangeByName(rowNameForCell);
            var formula = string.Format(
                "={0}-{1}",
                entireBalanceRange.ChangeColumns(column).GetAddress(),
                GetSameColumnVerticalContinuousSumString(worksheet, column, sumStartRow, sumEndRow));

            return formula;
        }

        /// <summary>
        /// Returns the cell on the Model tab containing the BOP value given a pointer to the cell containing the EOP balance.
        /// </summary>
        public IRange GetBopValueCell(IRange eopValueCell)
        {
            // Callers treat a null result as "no BOP value", and GetAverageStringForEopValue then
            // returns null too.
            if (eopValueCell.Column == 3)
            {
                // there is no BOP column
                return null;
            }

            // The BOP value is the same row in an earlier period's column; this period decides
            // which earlier column is used.
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(eopValueCell.Column);
            // When the period number is 1, the column comes from the previous consecutive annual
            // period instead of the previous period at the same nesting level.
            if (period.PeriodNumber == 1)
            {
                return eopValueCell.ChangeColumns(period.GetPreviousConsecutiveAnnualPeriod().GetRowCell(5).Column);
            }
            
            // GetRowCell(5) is used only to read the earlier period's column number. The returned
            // cell keeps the EOP cell's row.
            return eopValueCell.ChangeColumns(period.GetPreviousPeriod(period.NestedLevel).GetRowCell(5).Column);
        }

        /// <summary>
        /// Returns the average formula for a cell that contains an EOP balance. If the EOP column is a major period (eg, 2017A, 1H17A), then the formula will be =AVERAGE(BOP and EOP). 
        /// If the EOP column is has subperiods (eg, 3Q17A has 1Q17A, 2Q17A, and 3Q17A), then the formula will be =AVERAGE(1Q17A EOP, 2Q17A EOP, 3Q17A EOP).
        /// </summary>
        /// <param name="assumeQPeriodInQhfyAreEmpty">Optional param to tell the method to treat every Q in a QHFY as empty. </param>
        public string GetAverageStringForEopValue(IRange eopCell, bool assumeQPeriodInQhfyAreEmpty = true)
        {
            // The period behind the EOP column decides between a two-point average and an average
            // over its sub-periods.
            var column = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(eopCell.Column);

            // This flag is true only for a half-year column in a model whose period layout is
            // Quarter.
            var isQhfyForecastingOption = column.IsHalfYear && column.ColumnManager.PeriodLayout == PeriodLayout.Quarter;
            // && binds tighter than ||, so assumeQPeriodInQhfyAreEmpty matters only in the
            // half-year-in-quarter-layout case. Periods with no sub-periods always take the
            // BOP/EOP branch.
            if (!column.HasSubPeriods || isQhfyForecastingOption && assumeQPeriodInQhfyAreEmpty)
            {
                var bopValueCell = GetBopValueCell(eopCell);
                if (bopValueCell == null)
                {
                    // With no BOP column, the method returns null rather than a one-argument
                    // AVERAGE.
                    return null;
                }

                // There is no leading "=", so callers can embed the result in a larger formula.
                return "AVERAGE(" + bopValueCell.GetAddress() + "," + eopCell.GetAddress() + ")";
            }

            // GetCellListOfSubPeriodAddresses supplies a comma-separated list of this row's cells,
            // one per sub-period of the column's period.
            return "AVERAGE(" + GetCellListOfSubPeriodAddresses(eopCell) + ")";
        }

        public string GetSumStringForSubperiodValues(IRange parentPeriodCell)
        {
            var column = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(parentPeriodCell.Column);
            // Only parent periods get a SUM. Leaf periods return null so the caller can tell that
            // nothing was built.
            if (column.HasSubPeriods)
            {
                return "SUM(" + GetCellListOfSubPeriodAddresses(parentPeriodCell) + ")";
            }

            return null;
        }

        public string GetSameColumnVerticalContinuousSumFormula(IWorksheet worksheet, int columnNumberToSum, int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            return "=" + GetSameColumnVerticalContinuousSumString(worksheet, columnNumberToSum, firstRowNumberOfSum, lastRowNumberOfSum);
        }

        public string GetSameColumnVerticalContinuousSumString(IWorksheet worksheet, int columnNumberToSum, int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            // Reversed bounds are swapped so the range always runs top to bottom. For example,
            // (10, 4) becomes the SUM of the cells from row 4 to row 10.
            if (firstRowNumberOfSum > lastRowNumberOfSum)
            {
                var temp = lastRowNumberOfSum;
                lastRowNumberOfSum = firstRowNumberOfSum;
                firstRowNumberOfSum = temp;
            }

            // Both endpoints are on the given worksheet in the same column. The text has no "=",
            // which lets GetCellMinusSumInColumnFormula embed it after a subtraction sign.
            return "SUM(" + worksheet.GetCell(firstRowNumberOfSum, columnNumberToSum).GetAddress() + ":" + worksheet.GetCell(lastRowNumberOfSum, columnNumberToSum).GetAddress() + ")";
        }

        public IEnumerable<string> GetSameColumnCellsBetweenTwoRows(IWorksheet worksheet, int column, string firstRow, string lastRow)
        {
            // Only the row numbers of the two names are used. The addresses come from the passed
            // worksheet and column.
            var firstRowIndex = lanvoraWorkbook.Workbook.GetRangeByName(firstRow).Row;
            var lastRowIndex = lanvoraWorkbook.Workbook.GetRangeByName(lastRow).Row;

            // The bounds are swapped so the loop below runs upward from the smaller row.
            if (firstRowIndex > lastRowIndex)
            {
                var temp = lastRowIndex;
                lastRowIndex = firstRowIndex;
                firstRowIndex = temp;
            }

            // Because this is an iterator, the whole body runs lazily. The names are looked up and
            // the addresses produced only when the caller enumerates the result, one address per
            // row, both ends included.
            for (var i = firstRowIndex; i <= lastRowIndex; i++)
            {
                yield return worksheet.GetCell(i, column).GetAddress();
            }
        }

        public string GetSameColumnConditionalVerticalContinuousSumString(IWorksheet worksheet, int columnNumberToSum, int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            // Min and Max put the bounds in order without an explicit swap. Both the ISNUMBER list
            // and the SUM use the ordered pair.
            var firstRowNumber = Math.Min(firstRowNumberOfSum, lastRowNumberOfSum);
            var lastRowNumber = Math.Max(firstRowNumberOfSum, lastRowNumberOfSum);

            var andSum = new StringBuilder();
            // The result has the shape IF(AND(ISNUMBER(cell),...),SUM(first:last),"n/a").
            andSum.Append("IF(AND(");

            for (var row = firstRowNumber; row <= lastRowNumber; row++)
            {
                var currentRow = worksheet.GetCell(row, columnNumberToSum);
                andSum.Append(
                    $"ISNUMBER({currentRow.GetAddress()}),");
            }
            // This removes the comma after the last ISNUMBER term. Since first <= last, the loop
            // always runs at least once, so there is always a comma to remove.
            andSum.Remove(andSum.Length - 1, 1);
            andSum.Append("),");
            andSum.Append(GetSameColumnVerticalContinuousSumString(worksheet, columnNumberToSum, firstRowNumber, lastRowNumber));
            // If any cell in the range is not a number, the cell shows the text n/a. Example for
            // column C, rows 3 to 4: IF(AND(ISNUMBER(C3),ISNUMBER(C4)),SUM(C3:C4),"n/a").
            andSum.Append(",\"n/a\")");
            return andSum.ToString();
        }

        public string GetDivisionFormula(string numeratorRowName, string denominatorRowName, int column)
        {
            return "=" + GetDivisionString(numeratorRowName, denominatorRowName, column);
        }

        public string GetDivisionString(string numeratorRowName, string denominatorRowName, int column)
        {
            // Both named rows are moved to the same column, giving something like G12/G15 without
            // a leading "=".
            return
                $"{lanvoraWorkbook.Workbook.GetRangeByName(numeratorRowName).ChangeColumns(column).GetAddress()}/{lanvoraWorkbook.Workbook.GetRangeByName(denominatorRowName).ChangeColumns(column).GetAddress()}";
        }

        /// <summary>
        /// Finds the period in the previous year that holds the same position as the period of
        /// cellToInsertTo's column (PeriodRelation.SameColPreviousYear). The lookup uses the column
        /// manager of the sheet holding referenceRow, and any step that finds nothing returns null.
        /// </summary>
        public Period GetSamePeriodPreviousYear(IRange referenceRow, IRange cellToInsertTo)
        {
            var wbs = lanvoraWorkbook.GetStandardWorksheetByRange(referenceRow); // Using referenceRow since cellToInsertTo might not be an actual range (e.g. ModifyRow's forecastAssumption param)
            if (wbs == null)
            {
                return null;
            }
            
            var columnOfCellToInsertTo = wbs.ColumnManager.GetPeriodByColumnNumber(cellToInsertTo.Column);
            if (columnOfCellToInsertTo == null)
            {
                return null;
            }

            var sameColNoPrevYear = wbs.ColumnManager.GetRelativePeriod(PeriodRelation.SameColPreviousYear, columnOfCellToInsertTo);
            if (sameColNoPrevYear == null)
            {
                return null;
            }

            return sameColNoPrevYear;
        }

        public string GetSamePeriodPreviousYearAddress(IRange cellToInsertTo, string nameOfReferenceRow = null)
        {
            // Without a reference row name, the target cell is its own reference, so the result is
            // the address one year back on the target's own row.
            var rangeToReference = nameOfReferenceRow == null ? cellToInsertTo : lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);
            if (rangeToReference == null)
            {
                return null;
            }

            // The address gets a sheet prefix only when the target and the reference are on
            // different sheets, so same-sheet formulas stay short.
            var shouldAddFullAddressPrefix = cellToInsertTo.Worksheet.Name != rangeToReference.Worksheet.Name;
            // The null-conditional means a missing prior-year period gives null instead of
            // throwing. The row comes from the reference range and the column from the prior-year
            // period.
            return GetSamePeriodPreviousYear(rangeToReference, cellToInsertTo)?.GetRowCell(rangeToReference.Row).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix);
        }

        public string GetYoYGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // The named row supplies the row. cellToInsertTo supplies both the current column and,
            // through GetSamePeriodPreviousYear, the prior-year column.
            var endCell = lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);
            if (endCell == null)
            {
                return null;
            }
            var colPrevYear = GetSamePeriodPreviousYear(endCell, cellToInsertTo);
            if (colPrevYear == null)
            {
                return null;
            }

            var shouldAddFullAddressPrefix = endCell.Worksheet.Name != cellToInsertTo.Worksheet.Name;
            // The result is current / prior - 1. With the name on row 20, current column H and
            // prior-year column D, it reads H20/D20-1, prefixed with the sheet name when the
            // sheets differ.
            return $"{endCell.ChangeColumns(cellToInsertTo.Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}/{endCell.ChangeColumns(colPrevYear.GetRowCell(5).Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}-1";
        }

        public string GetYoYChangeString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            var endCell = lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);
            if (endCell == null)
            {
                return null;
            }
            var colPrevYear = GetSamePeriodPreviousYear(endCell, cellToInsertTo);
            if (colPrevYear == null)
            {
                return null;
            }

            var shouldAddFullAddressPrefix = endCell.Worksheet.Name != cellToInsertTo.Worksheet.Name;
            // This is the difference rather than the ratio, so the same inputs give H20-D20.
            return $"{endCell.ChangeColumns(cellToInsertTo.Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}-{endCell.ChangeColumns(colPrevYear.GetRowCell(5).Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}";
        }

        /// <summary>
        /// This formula is for the special case where negative values can switch the sign of % changes in value
        /// </summary>
        /// <param name="nameOfReferenceRow">The name of the referencing row.</param>
        /// <param name="cellToInsertTo">The cell to insert to.</param>
        /// <returns>The YoY growth formula, adjusted for negative values, as a string.</returns>
        public string GetNegativeSafeYoYGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // This is the prior-year value on the reference row. The condition below tests whether
            // it is greater than zero.
            var checkLineIsPositive = GetSamePeriodPreviousYearAddress(cellToInsertTo, nameOfReferenceRow);
            if (checkLineIsPositive == null)
            {
                return null;
            }
            var yoyChange = GetYoYGrowthString(nameOfReferenceRow, cellToInsertTo);
            if (yoyChange == null)
            {
                return null;
            }

            // When the prior-year value is zero or negative, the growth is negated. Example: prior
            // -50 and current -25 give -25/-50-1 = -0.5, which is flipped to 0.5, so a shrinking
            // loss reads as positive growth.
            return $"IF({checkLineIsPositive}>0,{yoyChange},-({yoyChange}))";
        }

        public string GetPeriodOverPeriodGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            var endCell = lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);
            if (endCell == null)
            {
                return null;
            }

            // The period comes from the Model sheet's column manager, even when the named row
            // lives on another sheet.
            Period cellCol = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(cellToInsertTo.Column);
            if (cellCol == null)
            {
                return null;
            }

            // The previous period at the same nesting level is used, so quarter columns compare
            // with the prior quarter and annual columns with the prior year.
            var prevCol = cellCol.GetPreviousPeriod(cellCol.NestedLevel);
            if (prevCol == null)
            {
                return null;
            }

            var shouldAddFullAddressPrefix = endCell.Worksheet.Name != cellToInsertTo.Worksheet.Name;
            // The result is current / previous - 1 on the named row, with a sheet prefix when the
            // sheets differ.
            return $"{endCell.ChangeColumns(cellToInsertTo.Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}/{endCell.ChangeColumns(prevCol.GetRowCell(5).Column).GetAddress(includeFullWorksheetNamePrefix: shouldAddFullAddressPrefix)}-1";
        }

        /// <summary>
        /// Returns a per-column builder in the Func&lt;LanvoraWorkbook, int, string&gt; form that
        /// ModifyRow's delegate parameters take. The name is resolved on every call rather than
        /// when the delegate is created, so it follows rows that moved in between.
        /// </summary>
        public static Func<LanvoraWorkbook, int, string> SameColumnReferenceFormulaCreator(string name, bool isPositive = true)
        {
            return (w, c) =>
            {
                var range = w.Workbook.GetRangeByName(name);
                if (range == null)
                {
                    // An unknown name yields an empty string, which ModifyRow then writes as the
                    // cell's formula.
                    return string.Empty;
                }
                // isPositive = false puts a minus sign in front of the reference, for example
                // =-C14.
                var neg = isPositive ? string.Empty : "-";
                return "=" + neg + range.ChangeColumns(c).GetAddress();
            };
        }

        public string GetSameColumnReferenceFormula(IWorksheet worksheet, int column, int[] rowsToRef, bool applyNegativeSignsToAllReferences = false)
        {
            return "=" + GetCellReferenceString(worksheet, column, rowsToRef, applyNegativeSignsToAllReferences);
        }

        public string GetSameColumnReferenceFormula(IWorksheet worksheet, int column, bool applyNegativeSignsToAllReferences = false, params string[] namesOfRowsToReference)
        {
            // Names that don't resolve, or that resolve to another sheet, are dropped. Only row
            // numbers remain, so every reference points into the given worksheet's column.
            var rowNumbersToRef = namesOfRowsToReference.Select(n => lanvoraWorkbook.Workbook.GetRangeByName(n)).Where(r => r != null && r.Worksheet.Name == worksheet.Name).Select(r => r.Row);
            // With nothing left to reference, the method returns null rather than a bare "=".
            if (!rowNumbersToRef.Any())
            {
                return null;
            }

            return GetSameColumnReferenceFormula(worksheet, column, rowNumbersToRef.ToArray(), applyNegativeSignsToAllReferences);
        }

        public string GetCellReferenceString(IWorksheet worksheet, int column, int[] rowsToRef, bool applyNegativeSignsToAllReferences = false)
        {
            // When negation is on, every term is subtracted: rows 5, 7 and 9 in column C give
            // -C5-C7-C9. Otherwise they give C5+C7+C9. An empty row array gives an empty string,
            // or a lone "-" when negated.
            var negative = applyNegativeSignsToAllReferences ? "-" : string.Empty;
            var positive = applyNegativeSignsToAllReferences ? "-" : "+";
            var refs = string.Join(
                positive,
                rowsToRef.Select(r => worksheet.GetCell(r, column).GetAddress())
            );

            return negative + refs;
        }

        public string AddSameColumnReferenceToExistingFormula(string rowNameForExistingFormula, int column, string rowToAddReferenceFor, bool applyNegativeSignToReference = false)
        {
            return AddSameColumnReferenceToExistingFormula(rowNameForExistingFormula, column, new List<string> { rowToAddReferenceFor }, applyNegativeSignToReference);
        }

        public string AddSameColumnReferenceToExistingFormula(string rowNameForExistingFormula, int column, IEnumerable<string> rowsToAddReferencesFor, bool applyNegativeSignToAllReferences = false)
        {
            // Reads the formula already in the named row at this column and appends the new
            // references to its text.
            var existingRow = lanvoraWorkbook.Workbook.GetRangeByName(rowNameForExistingFormula).ChangeColumns(column);
            var existingFormula = existingRow.Formula?.ToString();
            // A cell with no formula gives null, so the caller can tell nothing could be appended.
            if (existingFormula == null)
            {
                return null;
            }

            // The joiner is "+" for positive terms and empty for negated ones, because
            // GetCellReferenceString already starts with "-" then. Example: an existing =C10+C11
            // with row 12 added negated gives =C10+C11-C12.
            var negative = applyNegativeSignToAllReferences ? string.Empty : "+";
            // Each added name contributes only its row number. The column is the one passed in,
            // and the sheet is the existing row's sheet.
            return existingFormula + negative + GetCellReferenceString(existingRow.Worksheet, column, rowsToAddReferencesFor.Select(r => lanvoraWorkbook.Workbook.GetRangeByName(r).Row).ToArray(), applyNegativeSignToAllReferences);
        }

        public string GetCellListOfSubPeriodAddresses(IRange indexAnnualCell)
        {
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(indexAnnualCell.Column);
            // An unknown period and a period without sub-periods both return null.
            if (period?.HasSubPeriods == true)
            {
                // Each sub-period's header cell locates its column, and moving that cell to the
                // index cell's row gives the value address. The commas suit AVERAGE and SUM
                // argument lists.
                return string.Join(",", period.SubPeriods.Select(p => ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(p).ChangeRows(indexAnnualCell.Row).GetAddress()));
            }

            return null;
        }

        /// <summary>
        /// Gets the list of cell addresses of the last twelve months of a period.
        /// </summary>
        public string GetCellListOfLtmAddresses(IRange indexCell)
        {
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(indexCell.Column);
            // The column manager supplies the periods that make up the last twelve months ending
            // at this column's period. A null or empty set gives null.
            var ltmPeriods = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetLastTwelveMonths(period);
            if (ltmPeriods.IsNullOrEmpty())
            {
                return null;
            }

            // The addresses are read on the index cell's row, one per LTM period, joined with
            // commas.
            return string.Join(",", ltmPeriods.Select(p => p.GetRowCell(indexCell.Row).GetAddress()));
        }

        /// <summary>
        /// Gets the sum of the LTM as a formula.
        /// </summary>
        public string GetSumOfLtmFormula(IRange indexCell)
        {
            var ltmAddresses = GetCellListOfLtmAddresses(indexCell);
            if (ltmAddresses == null)
            {
                return null;
            }

            // A single address is returned bare and several are wrapped in SUM. The comma check
            // works because the list above is joined with commas.
            return !ltmAddresses.Contains(",") ? ltmAddresses : "SUM(" + ltmAddresses + ")";
        }

        /// <summary>
        /// Returns a conditional SUM string that works best for Non-HFY companies.  
        /// This method will handle modifying the column header of the calling cell for HFY purposes.
        /// </summary>
        /// <param name="indexAnnualCell">The cell where the sum will appear.</param>
        public string GetConditionalSumOfSubPeriodString(IRange indexAnnualCell)
        {
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(indexAnnualCell.Column);
            if (period == null)
            {
                return null;
            }
            // Sub-period addresses are found the same way as in GetCellListOfSubPeriodAddresses:
            // the header cell of each sub-period is moved onto the index cell's row.
            var subperiodAddresses = period.SubPeriods.Select(p =>
                ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(p).ChangeRows(indexAnnualCell.Row).GetAddress()).ToList();
            if (subperiodAddresses.Count == 0)
            {
                return null; // has no subperiods
            }

            // One ISBLANK term per sub-period cell, comma-separated for OR.
            var isblanks = string.Join(",", subperiodAddresses.Select(s => $"ISBLANK({s})"));

            // Returns n/a if any sub-period cell is blank, otherwise their SUM. Example with
            // sub-periods in columns C and D on row 9:
            // IF(OR(ISBLANK(C9),ISBLANK(D9)),"n/a",SUM(C9,D9)).
            return $"IF(OR({isblanks}),\"n/a\",SUM({GetCellListOfSubPeriodAddresses(indexAnnualCell)}))";
        }
        
        public string GetConditionalSumOfSubPeriodFormula(IRange indexAnnualCell)
        {
            var sumOfSubPeriodString = GetConditionalSumOfSubPeriodString(indexAnnualCell);
            // Null passes through unchanged; otherwise a leading "=" turns the text into a
            // formula.
            return sumOfSubPeriodString == null ? null : "=" + sumOfSubPeriodString;
        }

        public string GetDaysInPeriodDividedByDaysInYearNormalizer(int column)
        {
            var daysRatio = GetDaysInPeriodDividedByDaysInYearString(column);
            // Returns "*ratio" to append as a multiplier. For annual columns it returns an empty
            // string, so appending leaves the formula unchanged.
            return !string.IsNullOrEmpty(daysRatio) ? $"*{daysRatio}" : string.Empty;
        }

        public string GetDaysInYearDividedByDaysInPeriodNormalizer(int column)
        {
            var daysRatio = GetDaysInYearDividedByDaysInPeriodString(column);
            // The inverse multiplier, built from GetDaysInYearDividedByDaysInPeriodString, with
            // the same empty-string case.
            return !string.IsNullOrEmpty(daysRatio) ? $"*{daysRatio}" : string.Empty;
        }

        public string GetDaysInPeriodDividedByDaysInYearString(int column)
        {
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(column);
            // Annual periods, and periods without an annual parent, get an empty string, which the
            // normalizers above turn into no multiplier.
            var parentYear = period.AnnualPeriod;
            if (!period.IsAnnual && parentYear != null)
            {
                // The row named MO_Common_FPDays provides both cells: this column's entry and the
                // parent year's entry.
                var daysRow = lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");
                var daysInPeriodCell = daysRow.ChangeColumns(column);
                // The parent year's header cell locates its column, and ChangeRows moves it onto
                // the days row.
                var daysInParentYearCell = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(parentYear).ChangeRows(daysRow.Row);
                // Example: a period cell holding 90 and a year cell holding 360 evaluate to 0.25
                // in the sheet.
                return $"{daysInPeriodCell.GetAddress()}/{daysInParentYearCell.GetAddress()}";
            }

            return string.Empty;
        }

        public string GetDaysInPeriodDividedByDaysInParentPeriodString(int column)
        {
            // Like the string above, but divides by the immediate parent period instead of the
            // annual one. A period with no parent gives an empty string.
            var parentPeriod = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(column).ParentPeriod;
            if (parentPeriod != null)
            {
                var daysRow = lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");
                var daysInPeriodCell = daysRow.ChangeColumns(column);
                var daysInParentPeriodCell = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(parentPeriod).ChangeRows(daysRow.Row);
                return $"{daysInPeriodCell.GetAddress()}/{daysInParentPeriodCell.GetAddress()}";

            }

            return string.Empty;

        }

        public string GetDaysInYearDividedByDaysInPeriodString(int column)
        {
            var period = ((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(column);
            var parentYear = period.AnnualPeriod;
            if (!period.IsAnnual && parentYear != null)
            {
                var daysRow = lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");
                var daysInPeriodCell = daysRow.ChangeColumns(column);
                var daysInParentYearCell = ((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetHeaderCellByPeriod(parentYear).ChangeRows(daysRow.Row);
                // The same two cells as GetDaysInPeriodDividedByDaysInYearString, in the opposite
                // order: year over period. 90 and 360 evaluate to 4.
                return $"{daysInParentYearCell.GetAddress()}/{daysInPeriodCell.GetAddress()}";
            }

            return string.Empty;
        }

        public string GetMonthsInPeriodString(int column)
        {
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(column);
            // Annual columns return the literal 12. Other columns return the day ratio times 12,
            // so a 0.25 ratio evaluates to 3.
            return period.IsAnnual ? "12" : GetDaysInPeriodDividedByDaysInYearString(column) + "*12";
        }

        public string GetVerticalBackoutFormula(IWorksheet worksheet, int column, int totalValueRow, int[] rowsToSubtractFromTotal)
        {
            // Gives the total cell followed by each listed row with a minus sign, with no leading
            // "=". Total row 20 and rows 15 and 16 in column C give C20-C15-C16.
            return worksheet.GetCell(totalValueRow, column).GetAddress() + GetCellReferenceString(worksheet, column, rowsToSubtractFromTotal, true);
        }

        public OpResult AllRequiredNamedRangesExist(IList<string> requiredNamedRanges, string additionalErrorMessageDetail = null)
        {
            var result = new OpResult();
            // A name counts as missing whenever GetRangeByName returns null for it.
            var missingNames = requiredNamedRanges.Where(n => lanvoraWorkbook.Workbook.GetRangeByName(n) == null).ToList();
            if (missingNames.Any())
            {
                // All missing names are listed one per line. Any extra detail is appended after
                // two newlines.
                var error = new Error("All Required Named Ranges Exist Error", "The following names are missing or refer to a deleted row:" + Environment.NewLine + string.Join(Environment.NewLine, missingNames) + (additionalErrorMessageDetail != null ? "\n\n" + additionalErrorMessageDetail : null), false);
                result.AddUserMessage(error);
            }
            // The result is marked complete whether or not errors were added, so callers learn
            // about failures only from its user messages.
            result.SetOperationComplete();
            return result;
        }

        public OpResult NoForbiddenDefinedNamesExist(IList<string> forbiddenNamesThatShouldNotExist)
        {
            var result = new OpResult();

            // This uses CheckNameExists rather than resolving a range. A name that exists but no
            // longer points at a row still counts as existing.
            var namedNamesThatShouldNotExist = forbiddenNamesThatShouldNotExist.Where(n => lanvoraWorkbook.Workbook.CheckNameExists(n)).ToList();

            if (namedNamesThatShouldNotExist.Any())
            {
                var error = new Error("Names Already Exist Error", "The following names already exist within the workbook:" + Environment.NewLine + string.Join(Environment.NewLine, namedNamesThatShouldNotExist), false);
                result.AddUserMessage(error);
            }

            result.SetOperationComplete();
            return result;
        }

        public OpResult AddBlockOfRowsBelow(string rowToAddRowsBelow, List<string> namesOfRowsToAdd)
        {
            var anchorRow = lanvoraWorkbook.Workbook.GetRangeByName(rowToAddRowsBelow);
            if (anchorRow == null)
            {
                // An unresolved anchor name returns a result that carries the error. The overload
                // below is not called in that case.
                return new OpResult(new Error("Error Adding Rows", "Could not find the anchor row to add rows below: " + rowToAddRowsBelow, false));
            }

            return
                AddBlockOfRowsBelow(anchorRow.Worksheet, anchorRow.Row, namesOfRowsToAdd);
        }

        public OpResult AddBlockOfRowsBelow(IWorksheet worksheet, int rowNumberToAddRowsBelow, List<string> namesOfRowsToAdd)
        {
            var result = new OpResult();

            // Records whether column A of the anchor row has a bottom border before anything is
            // inserted. If it does, the border is reapplied to the anchor row after the block is
            // added.
            var addBorder = worksheet.GetCell(rowNumberToAddRowsBelow, 1).Borders.IndexedBorders[BorderIndex.Bottom].LineWeightStyle != LineWeightStyle.None;

            // The last column number bounds the ranges whose borders are cleared and reapplied.
            var lastColumn = worksheet.GetLastColumnNumber(5);

            for (var i = 0; i < namesOfRowsToAdd.Count; i++)
            {
                // New rows stack downward in list order. With anchor 10 and three names, rows go
                // in at 11, 12 and 13, each below the one inserted before it.
                var rowNum = rowNumberToAddRowsBelow + 1 + i;

                worksheet.InsertRow(rowNum);

                // Clears borders across the used width of the new row, so it carries no borders
                // inherited from its neighbours.
                worksheet.GetRange(rowNum, 1, rowNum, lastColumn).RemoveBorders(default(BorderIndex), BorderIndex.Bottom);

                // A null or empty name leaves the row unnamed. AddBlockOfRowsBlow relies on this
                // by passing only nulls.
                if (!string.IsNullOrEmpty(namesOfRowsToAdd[i]))
                {
                    worksheet.GetCell(rowNum, 1).EntireRow.AddNameToWorkbookScope(namesOfRowsToAdd[i]);
                }
            }

            if (addBorder)
            {
                worksheet.GetRange(rowNumberToAddRowsBelow, 1, rowNumberToAddRowsBelow, lastColumn).ApplyBorders(BorderIndex.Bottom);
            }

            result.SetOperationComplete();
            return result;
        }

        public OpResult AddBlockOfRowsBlow(IWorksheet worksheet, int rowNumberToAddRowsBelow, int numRowsToAdd)
        {
            // This is the count-only form: it passes numRowsToAdd null names, so rows are inserted
            // but none is named.
            return AddBlockOfRowsBelow(worksheet, rowNumberToAddRowsBelow, Enumerable.Repeat((string)null, numRowsToAdd).ToList());
        }

        public void AddOrMoveStockHighLowAverageToggle(IRange cellToAddToggleTo, string definedName)
        {
            if (cellToAddToggleTo == null)
            {
                throw new ArgumentNullException(nameof(cellToAddToggleTo));
            }

            // The validation list below is an OFFSET from tb_ValuationToggle, so the method
            // refuses to run without that name.
            if (!workbook.CheckNameExists("tb_ValuationToggle"))
            {
                throw new InvalidOperationException("tb_ValuationToggle does not exist.");
            }

            // If the name already marks a toggle, that cell loses its validation and contents. The
            // cell to its left gets the old cell's number format back, replacing the label format
            // set further down.
            if (workbook.CheckNameExists(definedName))
            {
                var oldToggle = workbook.GetRangeByName(definedName);
                oldToggle.RemoveDataValidation();
                oldToggle.ClearContents();
                oldToggle.Offset(0, -1).NumberFormat = oldToggle.NumberFormat;
            }

            // The dropdown lists the three cells directly below tb_ValuationToggle: offset one
            // row, three rows tall, one column wide.
            cellToAddToggleTo.AddValidationList("=OFFSET(tb_ValuationToggle, 1, 0, 3, 1)");
            cellToAddToggleTo.FontColor = ColorLibrary.LanvoraDefaultFont.AssumptionValue;
            cellToAddToggleTo.AddNameToWorkbookScope(definedName);
            // The cell left of the toggle gets a custom format whose text section shows a "Toggle
            // >>>" label.
            cellToAddToggleTo.Offset(0, -1).NumberFormat = "_($* 0.00_);_($* (0.00);_($* \"-\"??_);_(@ *  \"Toggle  >>>\"_)";
            // The toggle starts on "Avg". The width check afterwards only ever widens the column,
            // to at least 8.5.
            cellToAddToggleTo.Value = "Avg";
            if (cellToAddToggleTo.ColumnWidth < 8.5)
            {
                cellToAddToggleTo.ColumnWidth = 8.5;
            }
        }

        public OpResult AddBlockOfRowsAsNewSection(string sectionHeaderNameForSectionToAddBelow, string newSectionHeaderName, string newSectionHeaderDescription, List<string> namesOfRowsInSectionToAdd)
        {
            var result = new OpResult();

            // RangeTools finds the last blank row of the section under the given header name. The
            // new section is built below that row.
            var lastBlankRowInSectionToAddNewRowsBelow = RangeTools.FindLastBlankRowInSection(sectionHeaderNameForSectionToAddBelow, lanvoraWorkbook);

            if (lastBlankRowInSectionToAddNewRowsBelow == null)
            {
                result.AddUserMessage(new Error("Error Adding Section", "Could not find the last row in the section specified by the section header " + sectionHeaderNameForSectionToAddBelow + ".", false));
                return result;
            }

            lastBlankRowInSectionToAddNewRowsBelow.Worksheet.InsertRow(lastBlankRowInSectionToAddNewRowsBelow.Row + 1); //The row above this one is blank, so this guarantees the new insert will have something above and below it.

            // Determine where to add new row & what row it will go in now that we COULD have more than 1 blank row, so we need to jump over the first of those.
            var newHeaderEntireRow = lastBlankRowInSectionToAddNewRowsBelow.Offset(1, 0).EntireRow;

            // The row under the blank row becomes the new header and receives the header name
            // first. AddBlockOfRowsBelow then looks that name up to place the data rows directly
            // beneath it.
            newHeaderEntireRow.AddNameToWorkbookScope(newSectionHeaderName);

            AddBlockOfRowsBelow(newSectionHeaderName, namesOfRowsInSectionToAdd);

            // If B is the blank row and N the number of data rows, the header is at B+1 and the
            // data at B+2 through B+1+N, so the closing blank goes at B+N+2. Example: B = 30 and N
            // = 3 give header 31, data 32 to 34, and the blank at 35.
            var newSectionBottomRow = lastBlankRowInSectionToAddNewRowsBelow.Row + 1 + namesOfRowsInSectionToAdd.Count + 1;
            lastBlankRowInSectionToAddNewRowsBelow.Worksheet.InsertRow(newSectionBottomRow); // insert the bottom blank row of the section.

            // Header styling spans column 1 to the last column of the sheet that holds the header
            // row.
            var entireRow = newHeaderEntireRow.ChangeColumns(1, lanvoraWorkbook.GetStandardWorksheetByRange(newHeaderEntireRow).GetLastColumnNumber(false));
            entireRow.FontColor = ColorLibrary.LanvoraDefaultFont.Header;
            entireRow.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            entireRow.FontBold = true;
            entireRow.NumberFormat = "_(* #,##0_);_(* (#,##0);_(* \"-\"??_);_(@_)";

            // Only column A of the header gets the description text and indent level 0.
            var headerRow = newHeaderEntireRow.ChangeColumns(1);
            headerRow.Value = newSectionHeaderDescription;
            headerRow.IndentLevel = 0;

            result.SetOperationComplete();
            return result;
        }

        /// <summary>
        /// Applies each argument that is non-null (or true) as one change, in a fixed order: the
        /// row name, column A, working-range formulas, forecast assumption cells, forecast-range
        /// formulas and values, then formatting, grouping and forecast values. Per-column delegates
        /// receive the workbook and a column number and return formula or value text. The other
        /// ModifyRow overloads and AddRowAbove/AddRowBelow all end here.
        /// </summary>
        public void ModifyRow(
            IWorksheet worksheet,
            int rowNumber,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> entireForecastRangeFormula = null,
            Func<LanvoraWorkbook, int, string> entireForecastRangeValue = null,
            Func<LanvoraWorkbook, int, string> forecastAssumptionCellFormula = null,
            Func<LanvoraWorkbook, int, string> forecastAssumptionCellValue = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            bool? halveRowHeightOfRowAbove = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true,
            string definedNameForRow = null,
            bool checkCellIsEmpty = false
        )
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            var c1Cell = worksheet.GetCell(rowNumber, 1);

            if (definedNameForRow != null)
            {
                // The name is attached before anything else, so it is already in place when the
                // column A formula is calculated below.
                worksheet.GetCell(rowNumber, 1).EntireRow.AddNameToWorkbookScope(definedNameForRow);
            }

            // A column A formula takes precedence over columnAText; when both are given, the text
            // is ignored.
            if (columnAFormula != null)
            {
                c1Cell.Formula = columnAFormula;
                c1Cell.Calculate(); // Note: this is done here b/c if you change too many cell props at once (like font color), then format copying occurs and sometimes overwrites the newly changed property.
            }
            else if (columnAText != null)
            {
                c1Cell.Value = columnAText;
            }
            if (indentLevel != null)
            {
                c1Cell.IndentLevel = indentLevel.Value;
            }

            // The working range is the row's data cells on the Model sheet as RangeTools defines
            // them. entireRow stretches that range from column 1 to the Model sheet's last column,
            // and receives the row-wide font, fill, border and bold settings.
            var exactWorkingRange = RangeTools.GetEntireWorkingRange(c1Cell, lanvoraWorkbook.Model);
            var entireRow = exactWorkingRange.ChangeColumns(1,  ((StandardWorksheet) lanvoraWorkbook.Model).GetLastColumnNumber(false));

            if (workingRangeFormula != null)
            {
                // The annualOnly path does not apply checkCellIsEmpty or the quarter-clearing rule
                // below. Non-annual cells are cleared even if they held data.
                if (annualOnly)
                {
                    // add the annual ones first, then clear all non-annual ones
                    exactWorkingRange.GetCells().Where(c => ((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(c.Column)
                         .IsAnnual).ToList().ForEach(c => c.Formula = workingRangeFormula(lanvoraWorkbook, c.Column));

                    exactWorkingRange.GetCells().Where(c => !((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(c.Column)
                        .IsAnnual).ToList().ForEach(c => c.ClearContents());
                }
                else
                {
                    foreach (var c in exactWorkingRange.GetCells())
                    {
                        // With checkCellIsEmpty set, blank cells stay blank, so only cells that
                        // already hold something are overwritten.
                        if (checkCellIsEmpty && c.IsEmpty())
                        {
                            continue;
                        }

                        // In a quarter layout with the flag set, quarter columns get a null
                        // formula instead of the delegate's result.
                        if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.PeriodLayout == PeriodLayout.Quarter && assumeQPeriodInQhfyAreBlank)
                        {
                            // Note that forecasting in Q's only happens during Q forecasting, but whether we don't ever want to forecast our Q's out in H forecasting at all is an open question.
                            if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(c.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                            {
                                // Need to clear any Q's leftover because of the way we need to build rows for H-based forecasting.
                                c.Formula = null;
                                continue;
                            }
                        }

                        c.Formula = workingRangeFormula(lanvoraWorkbook, c.Column);
                    }
                }
            }

            // GetForecastAssumptionCells picks the forecasted cells in assumption columns. Its
            // quarter-or-half filter depends on assumeQPeriodInQhfyAreBlank.
            if (forecastAssumptionCellFormula != null)
            {
                GetForecastAssumptionCells(c1Cell, assumeQPeriodInQhfyAreBlank).ForEach(c => c.Formula = forecastAssumptionCellFormula(lanvoraWorkbook, c.Column));
            }

            if (forecastAssumptionCellValue != null)
            {
                GetForecastAssumptionCells(c1Cell, assumeQPeriodInQhfyAreBlank).ForEach(c =>
                {
                    var rawValue = forecastAssumptionCellValue(lanvoraWorkbook, c.Column);
                    // Delegate text that parses as a double is stored as a number, so "0.05"
                    // becomes 0.05. Anything else is stored as text.
                    var isNumeric = double.TryParse(rawValue, out var numValue);
                    c.Value = isNumeric ? (object) numValue : rawValue;
                });
            }

            // The same quarter-clearing rule as the working-range loop, but over the forecasted
            // working range only and without the empty-cell skip.
            if (entireForecastRangeFormula != null)
            {
                RangeTools.GetForcastedWorkingRange(c1Cell, lanvoraWorkbook.Model).GetCells().ToList().ForEach(c =>
                {
                    if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.PeriodLayout == PeriodLayout.Quarter && assumeQPeriodInQhfyAreBlank)
                    {
                        // Note that forecasting in Q's only happens during Q forecasting, but whether we don't ever want to forecast our Q's out in H forecasting at all is an open question.
                        if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(c.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                        {
                            // Need to clear any Q's leftover because of the way we need to build rows for H-based forecasting.
                            c.Formula = null;
                            // This return leaves only the lambda, so ForEach moves on to the next
                            // cell.
                            return;
                        }
                    }

                    c.Formula = entireForecastRangeFormula(lanvoraWorkbook, c.Column);
                });
            }

            if (entireForecastRangeValue != null)
            {
                // Like the loop above, but it writes values, turning numeric text into doubles the
                // same way as the assumption-cell values.
                RangeTools.GetForcastedWorkingRange(c1Cell, lanvoraWorkbook.Model).GetCells().ToList().ForEach(c =>
                {
                    if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.PeriodLayout == PeriodLayout.Quarter && assumeQPeriodInQhfyAreBlank)
                    {
                        // Note that forecasting in Q's only happens during Q forecasting, but whether we don't ever want to forecast our Q's out in H forecasting at all is an open question.
                        if (((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(c.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                        {
                            // Need to clear any Q's leftover because of the way we need to build rows for H-based forecasting.
                            c.Value = null;
                            // return here skips to the next cell; the quarter cell has been set to
                            // a null value.
                            return;
                        }
                    }

                    var rawValue = entireForecastRangeValue(lanvoraWorkbook, c.Column);
                    var isNumeric = double.TryParse(rawValue, out var numValue);
                    c.Value = isNumeric ? (object)numValue : rawValue;
                });
            }

            if (rowFontColor.HasValue)
            {
                entireRow.FontColor = rowFontColor.Value;
            }

            if (rowInteriorColor.HasValue)
            {
                entireRow.InteriorColor = rowInteriorColor.Value;
            }

            if (workingRangeAlignment.HasValue)
            {
                exactWorkingRange.HorizontalAlignment = workingRangeAlignment.Value;
            }

            // true adds a top border, false removes it, and null leaves the border untouched. The
            // bottom border below works the same way.
            if (topBorder.HasValue)
            {
                if (topBorder.Value)
                {
                    entireRow.ApplyBorder(BorderIndex.Top);
                }
                else
                {
                    entireRow.RemoveBorders(BorderIndex.Top);
                }
            }

            if (bottomBorder.HasValue)
            {
                if (bottomBorder.Value)
                {
                    entireRow.ApplyBorder(BorderIndex.Bottom);
                }
                else
                {
                    entireRow.RemoveBorders(BorderIndex.Bottom);
                }
            }

            // Only an explicit true applies. It sets the height of the row above the working range
            // to 7.5.
            if (halveRowHeightOfRowAbove != null && halveRowHeightOfRowAbove.Value)
            {
                exactWorkingRange.ChangeRows(entireRow.Row - 1).RowHeight = 7.5;
            }

            // The number format applies to the working range only. Column A has its own
            // columnAFormat.
            if (numberFormat != null)
            {
                exactWorkingRange.NumberFormat = numberFormat;
            }

            if (bold != null)
            {
                entireRow.FontBold = bold.Value;
            }

            if (italic != null)
            {
                entireRow.FontItalic = italic.Value;
            }

            if (underlined != null)
            {
                entireRow.FontUnderline = underlined.Value;
            }

            if (columnAFormat != null)
            {
                c1Cell.NumberFormat = columnAFormat;
            }

            if (columnAComment != null)
            {
                // The comment text is attached to column A under a fixed header string.
                c1Cell.AddCommentWithHeader("Lanvora:", columnAComment);
            }

            if (group != null) // do last because GroupRow reorders things
            {
                if (group.Value)
                {
                    exactWorkingRange.Worksheet.GroupRow(exactWorkingRange.Row);
                }
                else
                {
                    exactWorkingRange.Worksheet.UngroupRow(exactWorkingRange.Row);
                }
            }

            // Constant forecast values are written after every formula, so they replace anything
            // the delegates put into the forecast assumption cells. rounding is turned off with
            // roundToDecimal: null.
            if (forecastValues != null)
            {
                SetForecastValue(exactWorkingRange, forecastValues, roundToDecimal: null, forecastInHPeriodsInQhfy: assumeQPeriodInQhfyAreBlank);
            }

            // Default copies the latest historical value, rounded to 2 decimals, into the forecast
            // assumption cells. It runs after forecastValues, so it overwrites them when both are
            // given.
            if (forecastingOption == ModifyRowForecastingOption.Default)
            {
                SetForecastValueBasedOnLatestHistoricalValue(exactWorkingRange, 2, assumeQPeriodInQhfyAreBlank);
            }
        }

        public void ModifyRow(string definedName, WorkingRangeFormula workingRangeFormula, 
            object forecastValues = null, string columnAFormula = null, int? indentLevel = null, string numberFormat = null,
            bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false, string columnAFormat = null, bool? group = null,
            string columnAText = null, string columnAComment = null, bool? topBorder = null,
            bool? bottomBorder = null, Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null, ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            if (workingRangeFormula == null)
            {
                throw new ArgumentNullException(nameof(workingRangeFormula));
            }

            // The name must resolve, since its worksheet and row are read directly.
            var range = workbook.GetRangeByName(definedName);
            var worksheet = range.Worksheet;
            var wbs = lanvoraWorkbook.GetStandardWorksheetByRange(range);
            var rowNumber = range.Row;

            // The WorkingRangeFormula object writes the row's formulas itself. That step is
            // skipped when the range isn't on a recognised standard worksheet.
            if (wbs != null)
            {
                workingRangeFormula.Apply(wbs, rowNumber, assumeQPeriodInQhfyAreBlank);
            }

            // Every delegate slot is null, so ModifyRow only applies text, formatting, grouping
            // and forecast values. The positional arguments follow the long parameter list:
            // forecastValues is the tenth argument, and the null before rowFontColor fills
            // halveRowHeightOfRowAbove.
            ModifyRow(worksheet, rowNumber, columnAFormula, indentLevel, null, null, null, null, null, forecastValues, numberFormat, bold, italic, underlined, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, null, rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        public void ModifyRow(
            string definedName,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
            Func<LanvoraWorkbook, int, string> entireForecastRangeFormula = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true,
            bool skipCellIfEmpty = false)
        {
            var worksheet = workbook.GetRangeByName(definedName).Worksheet;
            var rowNumber = workbook.GetRangeByName(definedName).Row;
            // forecastValuesFormula fills the forecast-assumption-cell formula slot and
            // entireForecastRangeFormula covers the whole forecasted range. Both value delegates
            // are null, and skipCellIfEmpty becomes checkCellIsEmpty.
            ModifyRow(worksheet, rowNumber, columnAFormula, indentLevel, workingRangeFormula, entireForecastRangeFormula, null, forecastValuesFormula, null, forecastValues,
                numberFormat, bold, italic, underlined, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, null, rowFontColor, rowInteriorColor,
                workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank, checkCellIsEmpty: skipCellIfEmpty);
        }

        /// <summary>
        /// Writes one formula per period rather than per column, and returns silently when the name
        /// or its standard worksheet can't be found.
        /// </summary>
        public void ModifyWorkingRangeFormula(string rowName, Func<LanvoraWorkbook, Period, string> formula, params PeriodCollection[] periods)
        {
            var range = lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            if (range == null)
            {
                return;
            }

            var wbs = lanvoraWorkbook.GetStandardWorksheetByRange(range);
            if (wbs == null)
            {
                return;
            }

            var po = new PeriodCollectionOrganizer(wbs);
            // The organizer maps each requested collection to its periods. Distinct removes
            // periods shared by several collections, so each cell on the row is written once.
            periods.SelectMany(p => po.PeriodCollectionDict[p]).Distinct().ToList().ForEach(
                                                                                            p => p.GetRowCell(range.Row).Formula = formula(lanvoraWorkbook, p));
        }

        public void ModifyWorkingRangeFormula(string rowName, Func<LanvoraWorkbook, IRange, string> formula, params PeriodCollection[] periods)
        {
            var range = lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            // A name that doesn't resolve gives null, which the range overload treats as a no-op.
            ModifyWorkingRangeFormula(range, formula, periods);
        }

        public void ModifyWorkingRangeFormula(IRange range, Func<LanvoraWorkbook, IRange, string> formula, params PeriodCollection[] periods)
        {
            if (range == null)
            {
                return;
            }

            var wbs = lanvoraWorkbook.GetStandardWorksheetByRange(range);
            if (wbs == null)
            {
                return;
            }

            var po = new PeriodCollectionOrganizer(wbs);
            // Like the period-based overload, but the delegate receives the target cell, so it can
            // build the formula from the cell's own address.
            periods
              .SelectMany(p => po.PeriodCollectionDict[p]).Distinct()
              .Select(p => p.GetRowCell(range.Row)).ToList()
              .ForEach(c => c.Formula = formula(lanvoraWorkbook, c));
        }

        public void MoveRow(IWorksheet worksheet, int fromRowNumber, int toRowNumber)
        {
            // Moving a row onto itself would be a no-op cut, so the method returns early.
            if (fromRowNumber == toRowNumber)
            {
                return;
            }

            var toRow = worksheet.GetRange(toRowNumber, 1, toRowNumber, 1).EntireRow;
            // The whole source row is cut onto the destination row, as picked by column 1 of each
            // row.
            worksheet.GetRange(fromRowNumber, 1, fromRowNumber, 1).EntireRow.Cut(toRow);
        }

        public void MoveRow(IWorksheet worksheet, string fromRowName, string toRowName)
        {
            var toRow = worksheet.Workbook.GetRangeByName(toRowName);
            // Cuts the range of the source name onto the range of the destination name, with no
            // row-count adjustment.
            worksheet.Workbook.GetRangeByName(fromRowName).Cut(toRow);
        }

        public void MoveRows(IRange fromRange, IRange toRange)
        {
            if (fromRange != null && toRange != null)
            {
                var fromRowCount = fromRange.RowsCount;
                var toRowCount = toRange.RowsCount;

                // The destination is resized to the source's height from its first row. A 3-row
                // source cut to a 1-row target at row 50 lands on rows 50 to 52.
                if (fromRowCount != toRowCount)
                {
                    // If not the same, change the total rows, based on the fromRange.
                    toRange = toRange.ChangeRows(toRange.Row, toRange.Row + fromRowCount - 1);
                }

                fromRange.Cut(toRange);
            }
        }

        public void AddRowAbove(
            IWorksheet worksheet,
            int anchorRowNumber,
            string definedNameForAddedRow = null,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true
        )
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            // Inserting at the anchor row pushes the anchor down, so the new row takes the
            // anchor's old number.
            worksheet.InsertRow(anchorRowNumber);
            var rowNumber = anchorRowNumber; // The above statement implies that the row being inserted has the same height and format of the previous row.

            if (definedNameForAddedRow != null)
            {
                worksheet.GetCell(rowNumber, 1).EntireRow.AddNameToWorkbookScope(definedNameForAddedRow);
            }

            // underlined and halveRowHeightOfRowAbove are passed as null. forecastValuesFormula
            // fills the forecast assumption cells, not the whole forecasted range.
            ModifyRow(worksheet, rowNumber, columnAFormula, indentLevel, workingRangeFormula, null, null, forecastValuesFormula, null, forecastValues, numberFormat, bold, italic, null, annualOnly,
                columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, null, rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        public void AddRowAbove(
            string anchorRowName,
            string definedNameForAddedRow = null,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true
        )
        {
            // The anchor name must resolve, because its worksheet and row are read directly.
            var anchorRow = workbook.GetRangeByName(anchorRowName);
            var worksheet = anchorRow.Worksheet;
            var rowNumber = anchorRow.Row;

            AddRowAbove(worksheet, rowNumber, definedNameForAddedRow, columnAFormula, indentLevel, workingRangeFormula, forecastValuesFormula, forecastValues, numberFormat, bold,
                        italic, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }
        
        public void AddRowBelow(
            IWorksheet worksheet,
            int anchorRowNumber,
            string definedNameForAddedRow = null,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true
        )
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            // Inserting at anchor + 1 puts the new row directly under the anchor, which keeps its
            // row number.
            worksheet.InsertRow(anchorRowNumber + 1);
            var rowNumber = anchorRowNumber + 1; 

            if (definedNameForAddedRow != null)
            {
                worksheet.GetCell(rowNumber, 1).EntireRow.AddNameToWorkbookScope(definedNameForAddedRow);
            }

            ModifyRow(worksheet, rowNumber, columnAFormula, indentLevel, workingRangeFormula, null, null, forecastValuesFormula, null, forecastValues, numberFormat, bold, italic, null, annualOnly,
                      columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, null, rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        public void AddRowBelow(
            string anchorRowName,
            string definedNameForAddedRow = null,
            string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
            object forecastValues = null,
            string numberFormat = null,
            bool? bold = null, bool? italic = null,
            bool annualOnly = false,
            string columnAFormat = null, bool? group = null,
            string columnAText = null,
            string columnAComment = null,
            bool? topBorder = null,
            bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null,
            XlHorizontalAlignment? workingRangeAlignment = null,
            ModifyRowForecastingOption forecastingOption = ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true
        )
        {
            // Resolves the anchor name to a sheet and row, then defers to the worksheet overload.
            var anchorRow = workbook.GetRangeByName(anchorRowName);
            var worksheet = anchorRow.Worksheet;
            var rowNumber = anchorRow.Row;

            AddRowBelow(worksheet, rowNumber, definedNameForAddedRow, columnAFormula, indentLevel, workingRangeFormula, forecastValuesFormula, forecastValues, numberFormat, bold,
                        italic, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder, rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        public void AddSectionHeader(IWorksheet worksheet, int rowAboveRowToAdd, string columnAText, string definedNameForAddedRow = null)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            // Checks column A of the given row, and of the row above it, for emptiness to decide
            // how many blank rows to insert so the header ends up with blank rows on both sides.
            var rowAboveRowToAddIsEmpty = worksheet.GetCell(rowAboveRowToAdd, 1).IsEmpty();
            var rowBelowRowToAddIsEmpty = rowAboveRowToAdd > 1 && worksheet.GetCell(rowAboveRowToAdd - 1, 1).IsEmpty(); // -1 is below b/c the AddRowBelow requires you to pass the number of the row above the one you're adding/modifying

            // When both rows hold content, two blank rows go in. With the row at 20, rows 20 and
            // 21 become blank, and AddRowBelow(20) then puts the header at 21 between two blanks.
            if (rowAboveRowToAdd > 1 && !rowAboveRowToAddIsEmpty && !rowBelowRowToAddIsEmpty)
            {
                worksheet.InsertRows(rowAboveRowToAdd, 2); // add a blank slot above and below so that the header/section gets sufficiently bordered.
            }
            else if (rowAboveRowToAddIsEmpty)
            {
                // When the given row is already empty, one blank row is inserted there, and the
                // header goes in at the next row, between the new blank and the old empty row.
                worksheet.InsertRow(rowAboveRowToAdd);
            }
            else // rowBelowRowToAddIsEmpty
            {
                // The row above is empty, so one blank is inserted at the given row and the anchor
                // steps back one. AddRowBelow then places the header right below that empty row,
                // with the new blank under it.
                worksheet.InsertRow(rowAboveRowToAdd);
                rowAboveRowToAdd--;
            }

            // Header styling: indent 0, bold, not italic, and header font and fill colours across
            // the whole row.
            AddRowBelow(worksheet, rowAboveRowToAdd, definedNameForAddedRow, indentLevel: 0, bold: true, italic: false, columnAText: columnAText, rowFontColor: ColorLibrary.LanvoraDefaultFont.Header, rowInteriorColor: ColorLibrary.LanvoraDefaultInterior.Header);
        }

        public void AddGeneralTableItem(IRange rangeToInsertBelow, string columnAText, string definedName, object value = null, string formula = null)
        {
            if (rangeToInsertBelow == null)
            {
                throw new ArgumentNullException(nameof(rangeToInsertBelow));
            }

            // Only rows on the Model sheet are accepted, because the new cells below are addressed
            // through lanvoraWorkbook.Model.
            if (rangeToInsertBelow.Worksheet.Name != lanvoraWorkbook.Model.Name)
            {
                throw new ArgumentException("Required range was not found on the Model tab.");
            }

            var rowToInsert = rangeToInsertBelow.Row + 1;
            rangeToInsertBelow.Worksheet.InsertRow(rowToInsert);

            // The check above makes the Model sheet the same sheet as rangeToInsertBelow, so this
            // is the freshly inserted row.
            var c1Cell = lanvoraWorkbook.Model.Worksheet.GetCell(rangeToInsertBelow.Row + 1, 1);

            c1Cell.Value = columnAText;
            // The name goes on the value cell one column to the right of the label, not on the
            // label in column A.
            c1Cell.Offset(0, 1).AddNameToWorkbookScope(definedName);

            if (value != null)
            {
                c1Cell.Offset(0, 1).Value = value;
                c1Cell.Offset(0, 1).Calculate();
            }

            // The formula is written after the value, so when both are given the formula is what
            // stays.
            if (formula != null)
            {
                c1Cell.Offset(0, 1).Formula = formula;
                c1Cell.Offset(0, 1).Calculate();
            }
        }

        /// <summary>
        /// Sets the forecast wokring range to the given value. This does so according to assumption columns and the column header mask.
        /// </summary>
        /// <param name="workingRow">The IRange of the row to set as.</param>
        /// <param name="value">The value to use.</param>
        /// <param name="roundToDecimal">The amount to round the number to. Defaults to 2 decimals.</param>
        /// <param name="forecastInHPeriodsInQhfy">True if forecasting into H periods in a QHFY.</param>
        public void SetForecastValue(IRange workingRow, object value, int? roundToDecimal = 2, bool forecastInHPeriodsInQhfy = true)
        {
            if (workingRow == null)
            {
                throw new ArgumentNullException(nameof(workingRow));
            }

            // Numeric conversion happens only when rounding is requested or the value is a string;
            // other values, such as an int with rounding off, pass through unchanged. Example:
            // "3.14159" with the default rounding becomes 3.14, while "n/a" fails to parse and is
            // written as text.
            double? doubleValue = null;
            if (roundToDecimal != null || value is string) // string is a special case b/c tryparse would do that (for example with value "0 ")
            {
                doubleValue = double.TryParse(value?.ToString(), out var n) ? n : (double?) null;
                if (doubleValue != null && roundToDecimal != null)
                {
                    doubleValue = Math.Round(doubleValue.Value, roundToDecimal.Value);
                }
            }

            // Every forecast assumption cell gets the same value and the assumption-value font
            // colour.
            GetForecastAssumptionCells(workingRow, forecastInHPeriodsInQhfy).ForEach(c =>
            {
                c.Value = doubleValue != null ? doubleValue.Value : value;
                c.FontColor = ColorLibrary.LanvoraDefaultFont.AssumptionValue;
            });
        }

        /// <summary>
        /// Sets the row's bounds using the Expected/Non-empty last value.
        /// </summary>
        /// <param name="workingRow">The IRange representing the row.</param>
        /// <param name="roundToDecimal">The number of decimal places the value should be.</param>
        /// <param name="forecastInHPeriodsInQhfy">True if the row will forecast into H periods in QHFY.</param>
        public void SetForecastValueBasedOnLatestHistoricalValue(IRange workingRow, int roundToDecimal, bool forecastInHPeriodsInQhfy)
        {
            // The source is the period before the first forecasted, expected, non-empty period, at
            // the same nesting level. Its cell on this row supplies the value.
            var firstForecastedPeriod = RangeTools.GetFirstForecastedExpectedNonEmptyPeriod(lanvoraWorkbook.Model, forecastInHPeriodsInQhfy);
            var mrpColumn = firstForecastedPeriod.GetPreviousPeriod(firstForecastedPeriod.NestedLevel);
            var sourceCell = workingRow.ChangeColumns(mrpColumn.GetRowCell(5).Column);

            // Recalculates the source cell first, so Value reflects its current formula result.
            sourceCell.Calculate();
            var value = sourceCell.Value;

            // The test compares the value's text with "0", so both a numeric zero and the string
            // "0" fall back to the last annual column at or before the Meta MRQ column number,
            // read on this row.
            if (value?.ToString() == "0") // There is an edge case where q models w/h mapping to 1q17 that generates an empty h17 column value, and the MRP cell stretches from h17 to 1q18
            {
                // Get the last mrp annual column because of how we had to construct annual h discontinued ops (see PBI 11044)
                value = ((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.ColumnHeaders.Keys.Where(c => c is Period && ((Period) c).IsAnnual && c.GetRowCell(5).Column <= lanvoraWorkbook.Meta.MrqColumnNumber).Last().GetRowCell(5).ChangeRows(workingRow.Row).Value;
            }
            // Rounding to roundToDecimal and the quarter/half filtering both happen in
            // SetForecastValue; ModifyRow passes 2 decimals.
            SetForecastValue(workingRow, value, roundToDecimal, forecastInHPeriodsInQhfy);
        }

        public void SetForecastFormula(IRange row, string formula, bool forecastInHPeriodsInQhfy = true)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // The same formula text goes into every assumption cell, with no per-column
            // adjustment.
            GetForecastAssumptionCells(row, forecastInHPeriodsInQhfy).ForEach(c => c.Formula = formula);
        }
        
        public List<IRange> GetForecastAssumptionCells(IRange row, bool forecastInHPeriodsInQhfy)
        {
            // Starts from the forecasted working range and keeps only the columns that the Model
            // sheet reports as assumption columns.
            var forecast = RangeTools.GetForcastedWorkingRange(row, lanvoraWorkbook.Model).GetCells().Where(c => lanvoraWorkbook.Model.IsAssumptionColumn(c.Column));
            
            if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.PeriodLayout == PeriodLayout.Quarter) // Forecast in all Q's in QHFY unless they want H.
            {
                // With the flag true, quarter columns are dropped and the forecast lands in half
                // columns. With it false, half columns are dropped instead.
                var periodsToExclude = forecastInHPeriodsInQhfy ? PeriodTypeRelations.Quarter.PeriodTypeString : PeriodTypeRelations.Half.PeriodTypeString;
                return forecast.Where(r => ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(r.Column).PeriodType != periodsToExclude).ToList();
            }

            // Other period layouts keep every forecasted assumption cell.
            return forecast.ToList();
        }

        public StandardRowDefinition.QhfyPeriodCollectionType DetermineQhfyType()
        {
            if (((StandardWorksheet) lanvoraWorkbook.Model).ColumnManager.PeriodLayout != PeriodLayout.Quarter)
            {
                // Models not laid out by quarter always get QhfyAllStatementsEmptyInQ.
                return StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ;
            }

            var colToCheck = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.MostRecentPeriod.GetNextPeriod(2);
            // Looks at the row named MO_RIS_NI_NONGAAP_Diluted in the column of
            // MostRecentPeriod.GetNextPeriod(2). An empty cell there means
            // QhfyAllStatementsEmptyInQ, anything else means QhfyBsCfsEmptyInQ.
            if (lanvoraWorkbook.Workbook.GetRangeByName("MO_RIS_NI_NONGAAP_Diluted").ChangeColumns(colToCheck.GetRowCell(5).Column).IsEmpty())
            {
                return StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ;
            }

            return StandardRowDefinition.QhfyPeriodCollectionType.QhfyBsCfsEmptyInQ;
        }

        public bool RemoveInModelCheck(string colADescription)
        {
            // Scans the rows of the MO_Section_ModelChecks section for the first one whose column
            // A text contains the description, ignoring case.
            var row = RangeTools.GetRowsInSection("MO_Section_ModelChecks", lanvoraWorkbook).EnumerableRows
                .Where(r =>
                       {
                           var colA = r.ChangeColumns(1).Value?.ToString();
                           return colA?.IndexOf(colADescription, StringComparison.OrdinalIgnoreCase) >= 0;
                       }
                      ).FirstOrDefault();

            // Only the first match is deleted. The return value tells the caller whether any row
            // was found.
            if (row != null)
            {
                row.Delete();
                return true;
            }
            return false;
        }

        public string RemovePrecedentFromArithmeticFormula(string formula, string precedent)
        {
            if (formula == null)
                return null;

            // A plain substring test is a quick exit. The whole-reference search below decides
            // what is actually removed.
            if (precedent == null || (formula.IndexOf(precedent) < 0))
                return formula;

            // numOperations leaves out '-', so a minus left at the front of the formula is kept as
            // a unary sign rather than stripped.
            List<char> operations = new List<char> { '+', '-', '/', '*' },
            numOperations = new List<char> { '+', '/', '*' };

            int index;
            // Repeats until no whole occurrence is left, so every copy of the precedent is
            // removed.
            while ((index = IndexOfWholeReference(formula, precedent)) >= 0)
            {
                // Index above 1 means the reference is not right after the leading "=". An
                // operator just before it goes too: removing B2 from =A1+B2-C3 gives =A1-C3.
                if (index > 1)
                {
                    if (operations.Contains(formula[index - 1]))
                        formula = formula.Remove(index - 1, precedent.Length + 1);
                    else
                        formula = formula.Remove(index, precedent.Length);
                }
                else
                {
                    // Right after "=", the operator after the reference is removed with it: =B2+C3
                    // becomes =C3. A reference that ends the formula is removed alone, so =B2
                    // becomes =.
                    formula = formula.EndsWith(precedent) ? formula.Remove(index, precedent.Length) : formula.Remove(index, precedent.Length + 1);
                }
            }

            // Cleans up empty brackets left behind. =A1+(B2) becomes =A1+() and then =A1, and
            // =(B2)-C3 becomes =-C3.
            while (formula.Contains("()"))
            {
                index = formula.IndexOf("()");
                if (index >= 1)
                {
                    formula = operations.Contains(formula[index - 1]) ? formula.Remove(index - 1, 3) : formula.Remove(index, 2);
                }

                // A leading '+', '/' or '*' left after the cleanup is dropped. A leading '-' stays
                // as a negation.
                if (formula.Length >= 2 && numOperations.Contains(formula[1]))
                {
                    formula = formula.Remove(1, 1);
                }
            }

            // If only the "=" is left, the result is an empty string.
            if (formula.Length == 1)
            {
                formula = "";
            }

            return formula;
        }

        private static int IndexOfWholeReference(string formula, string precedent)
        {
            // The lookarounds reject matches that touch letters, digits, underscores or dots, so
            // removing A1 leaves A10 and XA1 alone.
            var match = Regex.Match(formula, @"(?<![A-Za-z0-9_.])" + Regex.Escape(precedent) + @"(?![A-Za-z0-9_.])");
            return match.Success ? match.Index : -1;
        }

        /// <summary>
        /// None leaves forecasts alone. Default makes ModifyRow copy the latest historical value
        /// into the forecast assumption cells.
        /// </summary>
        public enum ModifyRowForecastingOption
        {
            None,
            Default,
        }

        public void SetBackgroundColorForNonHeaderRow(StandardWorksheet standardWorksheet, int row)
        {
            var columnFormatter = new Columns(standardWorksheet);
            // Each cell from column 1 to the sheet's last column first gets the background fill.
            // The Columns formatter then sets its column-specific interior colour, so its colour
            // wins wherever it sets one.
            standardWorksheet.Worksheet.GetRange(row, 1, row, standardWorksheet.GetLastColumnNumber(false)).GetCells().ToList()
                             .ForEach(c =>
                             {
                                 c.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
                                 columnFormatter.SetInteriorColorColumns(c, row);
                             });
        }
    }
}
