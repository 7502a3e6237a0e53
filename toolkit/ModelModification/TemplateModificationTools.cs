/*
 * Builds spreadsheet formula text for a period-based model workbook and edits its rows. Most
 * formula helpers turn a defined name into a row, map a column to a period through the model's
 * column manager, and join cell addresses into SUM, AVERAGE, division or growth expressions. Many
 * of them return null when a name, period or sub-period cannot be found, and the calling helpers
 * pass that null on. Row-editing methods insert rows, give them workbook-scope names and then send
 * them through the central ModifyRow overload, which writes formulas and values first and
 * formatting after. In the five-column layout a recurring flag decides whether quarter cells are
 * blanked, and OpResult carries validation errors back to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using Castle.Core.Internal;
using ResearchUtilities.Operations.Constructs;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using ResearchUtilities;
using ModelModification.WorkingRangeFormulas;
using ModelModification.RowDefinitions;
using ModelModification.Format;
using QuavaNix.Construct;
using System.Diagnostics.CodeAnalysis;
using GardaNia;

namespace ModelModification
{
    public class TemplateModificationTools
    {
        /// <summary>
        /// The model wrapper that supplies Model, Meta and the column manager for every period
        /// lookup. The workbook field below is its Workbook, cached once in the constructor, and
        /// both are used for defined-name lookups.
        /// </summary>
        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly IWorkbook workbook;

        public TemplateModificationTools(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.workbook = lanvoraWorkbook.Workbook;
        } 

        /// <param name="column">Typically this number is equal to lanvoraWorkbook.Meta.MrqColumnNumber,
        /// but that's allowing for it to be different.</param>
        public string GetCellMinusSumInColumnFormula(IWorksheet worksheet, string rowNameForCell, int column,
            int sumStartRow, int sumEndRow)
        {
            // The named range only fixes the row; ChangeColumns moves it to the requested column.
            // For example, a name on row 40 with column 10 and a sum over rows 20 to 30 gives
            // "=J40-SUM(J20:J30)".
            var cell = worksheet.Workbook.GetRangeByName(rowNameForCell);

            // cell - SUM(a:b)
            return string.Format("={0}-{1}", cell.ChangeColumns(column).GetAddress(false, false),
                GetSameColumnVerticalContinuousSumString(worksheet, column, sumStartRow, sumEndRow));
        }

        /// <param name="eopValueCell">End of period value cell.</param>
        public IRange GetBopValueCell(IRange eopValueCell)
        {
            // Column 3 returns null before any period lookup, so callers such as
            // GetAverageStringForEopValue must handle a missing beginning-of-period cell.
            if (eopValueCell.Column == 3) return null;

            var period = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(eopValueCell.Column);

            // The first period of a series takes its opening value from the previous consecutive
            // annual period. Later periods use the previous period at the same nesting level. In
            // both cases GetRowCell(5) is used only to obtain a column, and the row stays that of
            // eopValueCell.
            if (period.PeriodNumber == 1)
                return eopValueCell.ChangeColumns(period.GetPreviousConsecutiveAnnualPeriod().GetRowCell(5).Column);
            else
                return eopValueCell.ChangeColumns(period.GetPreviousPeriod(period.NestedLevel).GetRowCell(5).Column);
        }

        public string GetAverageStringForEopValue(IRange eopCell, bool assumeQPeriodInQhfyAreEmpty = true)
        {
            // Returns text without a leading "=", so it can be embedded in a larger formula.
            var period = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(eopCell.Column);

            // A two-point average of the opening and closing cells is used when the period has no
            // sub-periods, or when it is a half-year in the five-column layout and quarter cells
            // are assumed empty. Otherwise the average runs over the cells of every sub-period,
            // for example "AVERAGE(D54,E54)".
            if (period.HasSubPeriods == false
                || (period.IsHalfYear
                    && period.ColumnManager.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns
                    && assumeQPeriodInQhfyAreEmpty))
            {
                var bopCell = GetBopValueCell(eopCell);

                // When there is no opening cell, no partial average is built and the method
                // returns null.
                if (bopCell == null) return null;

                return string.Format("AVERAGE({0},{1})", bopCell.GetAddress(false, false), eopCell.GetAddress(false, false));
            }

            return string.Format("AVERAGE({0})", GetCellListOfSubPeriodAddresses(eopCell));
        }

        /// <param name="parentPeriodCell">Parent period value cell.</param>
        /// <returns>Formula to SUM all subperiods contributing to the value of this parent period cell.
        ///     Example: =SUM(F109,G109)</returns>
        /// <remarks>This is not a conditional-sum.</remarks>
        public string GetSumStringForSubperiodValues(IRange parentPeriodCell)
        {
            // Returns null for periods without sub-periods, so callers can tell that no SUM
            // applies.
            var column = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(parentPeriodCell.Column);

            if (column.HasSubPeriods)
                return string.Format("SUM({0})", GetCellListOfSubPeriodAddresses(parentPeriodCell));

            return null;
        }

        public string GetSameColumnVerticalContinuousSumFormula(IWorksheet worksheet, int columnNumberToSum,
            int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            // The Formula variant only adds the leading "=" to the String variant. The same
            // pairing recurs for division and conditional sums.
            return "=" + this.GetSameColumnVerticalContinuousSumString(worksheet, columnNumberToSum, firstRowNumberOfSum, lastRowNumberOfSum);
        }

        public string GetSameColumnVerticalContinuousSumString(IWorksheet worksheet, int columnNumberToSum,
            int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            // Swapping the bounds makes reversed row numbers give the same range. Rows 30 and 20
            // in column 4 both give "SUM(D20:D30)".
            if (firstRowNumberOfSum > lastRowNumberOfSum)
            {
                var temp = lastRowNumberOfSum;
                lastRowNumberOfSum = firstRowNumberOfSum;
                firstRowNumberOfSum = temp;
            }

            var firstCell = worksheet.GetCell(firstRowNumberOfSum, columnNumberToSum);
            var lastCell = worksheet.GetCell(lastRowNumberOfSum, columnNumberToSum);

            var sumFormula = string.Format("SUM({0}:{1})", firstCell.GetAddress(false, false), lastCell.GetAddress(false, false));

            return sumFormula;
        }

        public IEnumerable<string> GetSameColumnCellsBetweenTwoRows(IWorksheet worksheet, int column, string firstRow, string lastRow)
        {
            // Rows come from workbook-scope names, but cells are read from the worksheet argument.
            // Because this is an iterator, the name lookups and cell reads run only when the
            // result is enumerated.
            var firstRowCell = this.lanvoraWorkbook.Workbook.GetRangeByName(firstRow);
            var lastRowCell = this.lanvoraWorkbook.Workbook.GetRangeByName(lastRow);

            var firstRowIndex = firstRowCell.Row;
            var lastRowIndex = lastRowCell.Row;

            // Both end rows are included after the swap, so names on rows 12 and 10 yield the
            // addresses for rows 10, 11 and 12.
            if  (firstRowIndex > lastRowIndex)
            {
                var temp = lastRowIndex;
                lastRowIndex = firstRowIndex;
                firstRowIndex = temp;
            }

            for (int i = firstRowIndex; i <= lastRowIndex; i++)
            {
                yield return worksheet.GetCell(i, column).GetAddress(false, false);
            }
        }

        public string GetSameColumnConditionalVerticalContinuousSumString(IWorksheet worksheet, int columnNumberToSum,
              int firstRowNumberOfSum, int lastRowNumberOfSum)
        {
            int firstRowNum, lastRowNum;

            // Bounds are normalised into new locals so the loop and the inner SUM see the same
            // ordered range.
            if (firstRowNumberOfSum > lastRowNumberOfSum)
            {
                firstRowNum = lastRowNumberOfSum;
                lastRowNum = firstRowNumberOfSum;
            }
            else
            {
                firstRowNum = firstRowNumberOfSum;
                lastRowNum = lastRowNumberOfSum;
            }
                
            // For rows 20 to 22 in column 4 this builds
            // IF(AND(ISNUMBER(D20),ISNUMBER(D21),ISNUMBER(D22)),SUM(D20:D22),"n/a"). The result is
            // a number only when every cell holds a number.
            var andBuilder = new StringBuilder();
            andBuilder.Append("IF(AND(");
            
            // The loop runs at least once because firstRowNum is not greater than lastRowNum, so a
            // trailing comma always exists for the following Remove.
            for (int i = firstRowNum; i <= lastRowNum; i++)
            {
                var currentCell = worksheet.GetCell(i, columnNumberToSum);
                andBuilder.Append("ISNUMBER(" + currentCell.GetAddress(false, false) + "),");
            }
            //remove last comma, need it out to close off the "AND( parameters"
            andBuilder.Remove((andBuilder.Length - 1), 1);
            // Closes AND( and adds the comma that separates the IF condition from its true branch.
            andBuilder.Append("),");

            andBuilder.Append(GetSameColumnVerticalContinuousSumString(worksheet, columnNumberToSum, firstRowNum, lastRowNum));

            // The false branch of the IF is the literal text n/a.
            andBuilder.Append(",\"n/a\")");

            return andBuilder.ToString();
        }

        public string GetDivisionFormula(string numeratorRowName, string denominatorRowName, int column)
        {
            return "=" + GetDivisionString(numeratorRowName, denominatorRowName, column);
        }

        public string GetDivisionString(string numeratorRowName, string denominatorRowName, int column)
        {
            // Both names are moved to the same column, so the result divides the numerator row by
            // the denominator row within one period, for example "F40/F41".
            var numeratorCell = this.lanvoraWorkbook.Workbook.GetRangeByName(numeratorRowName).ChangeColumns(column);

            var denominatorCell = this.lanvoraWorkbook.Workbook.GetRangeByName(denominatorRowName).ChangeColumns(column);

            return numeratorCell.GetAddress(false, false) + "/" + denominatorCell.GetAddress(false, false);
        }

        public Period GetSamePeriodPreviousYear(IRange referenceRow, IRange cellToInsertTo)
        {
            // The period lookup uses the column manager of the standard worksheet that holds
            // referenceRow, but the column comes from cellToInsertTo. A cell on one sheet can
            // therefore be mapped through another sheet's period layout.
            var standardModel = this.lanvoraWorkbook.GetStandardWorksheetByRange(referenceRow);

            if (standardModel == null)
            {
                return null;
            }

            var period = standardModel.ColumnManager.GetPeriodByColumnNumber(cellToInsertTo.Column);

            if (period == null)
            {
                return null;
            }

            // Any missing worksheet, period or prior-year period ends the chain with null, and
            // every caller checks for it.
            var previousYearAnnualPeriod = standardModel.ColumnManager.GetRelativePeriod(PeriodRelation.PreviousYear, period);

            if (previousYearAnnualPeriod == null)
            {
                return null;
            }

            return previousYearAnnualPeriod;
        }

        public string GetSamePeriodPreviousYearAddress(IRange cellToInsertTo, string nameOfReferenceRow = null)
        {
            IRange referenceRow;

            // Without a name, the target cell's own row is the reference, so the prior-year cell
            // lies on the same row.
            if (nameOfReferenceRow != null) //Reference cell is in a different sheet
            {
                referenceRow = lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);
            }
            else
            {
                referenceRow = cellToInsertTo;
            }

            if (referenceRow == null) return null;

            var previousYearAnnualPeriod = GetSamePeriodPreviousYear(referenceRow, cellToInsertTo);
            // The sheet name goes into the address only when the reference row is on another
            // sheet, so same-sheet references stay short.
            var includeWorksheetInAddress = cellToInsertTo.Worksheet.Name != referenceRow.Worksheet.Name;

            // The prior-year period supplies the column and the reference row supplies the row. A
            // null period gives a null result through the ?. operator.
            return previousYearAnnualPeriod?.GetRowCell(referenceRow.Row).GetAddress(false, false, false, includeWorksheetInAddress);
        }

        public string GetYoYGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // Returns "current/prior-1": the reference row in the target column divided by the
            // same row in the prior-year column. For example, 120 this year against 100 last year
            // gives 0.2.
            var referenceRow = this.lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);

            if (referenceRow == null)
            {
                return null;
            }

            var previousYearAnnualPeriod = GetSamePeriodPreviousYear(referenceRow, cellToInsertTo);

            if (previousYearAnnualPeriod == null)
            {
                return null;
            }

            var includeWorksheetInAddress = referenceRow.Worksheet.Name != cellToInsertTo.Worksheet.Name;

            return string.Format("{0}/{1}-1", referenceRow.ChangeColumns(cellToInsertTo.Column).GetAddress(false, false, false, includeWorksheetInAddress),
                referenceRow.ChangeColumns(previousYearAnnualPeriod.GetRowCell(5).Column).GetAddress(false, false, false, includeWorksheetInAddress));
        }

        public string GetYoYChangeString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // Same lookups as GetYoYGrowthString but with a plain difference. With 120 against 100
            // the result is 20.
            var referenceRow = this.lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);

            if (referenceRow == null)
            {
                return null;
            }

            var previousYearAnnualPeriod = GetSamePeriodPreviousYear(referenceRow, cellToInsertTo);

            if (previousYearAnnualPeriod == null)
            {
                return null;
            }

            var includeWorksheetInAddress = referenceRow.Worksheet.Name != cellToInsertTo.Worksheet.Name;

            return string.Format("{0}-{1}", referenceRow.ChangeColumns(cellToInsertTo.Column).GetAddress(false, false, false, includeWorksheetInAddress),
                referenceRow.ChangeColumns(previousYearAnnualPeriod.GetRowCell(5).Column).GetAddress(false, false, false, includeWorksheetInAddress));
        }

        /// <returns>returns null if cannot add this YoY Growth formula.</returns>
        public string GetNegativeSafeYoYGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // previousPeriod is the prior-year address of the reference row, and it becomes the
            // sign test below. Either lookup failing yields null.
            var previousPeriod = GetSamePeriodPreviousYearAddress(cellToInsertTo, nameOfReferenceRow);

            if (previousPeriod == null)
            {
                return null;
            }

            var safeYoYGrowth = GetYoYGrowthString(nameOfReferenceRow, cellToInsertTo);

            if (safeYoYGrowth == null)
            {
                return null;
            }

            // =IF($CY$334>0,$CY$335/$CX$335-1,-($CY$335/$CX$335-1))
            return string.Format("IF({0}>0,{1},-({1}))", previousPeriod, safeYoYGrowth);
        }

        /// <returns>returns null if cannot add this PoP Growth formula.</returns>
        public string GetPeriodOverPeriodGrowthString(string nameOfReferenceRow, IRange cellToInsertTo)
        {
            // Unlike the year-over-year helpers, this uses the model's own column manager and the
            // previous period at the same nesting level. Quarter-over-quarter or half-over-half
            // growth therefore follows the column's nesting level.
            var referenceRow = this.lanvoraWorkbook.Workbook.GetRangeByName(nameOfReferenceRow);

            if (referenceRow == null)
            {
                return null;
            }

            var model = this.lanvoraWorkbook.Model;
            Period period = model.ColumnManager.GetPeriodByColumnNumber(cellToInsertTo.Column);

            if (period == null)
            {
                return null;
            }

            Period previousPeriod = period.GetPreviousPeriod(period.NestedLevel);

            if (previousPeriod == null)
            {
                return null;
            }

            var includeWorksheetInAddress = referenceRow.Worksheet.Name != cellToInsertTo.Worksheet.Name;

            return string.Format("{0}/{1}-1", referenceRow.ChangeColumns(cellToInsertTo.Column).GetAddress(false, false, false, includeWorksheetInAddress),
                referenceRow.ChangeColumns(previousPeriod.GetRowCell(5).Column).GetAddress(false, false, false, includeWorksheetInAddress));
        }

        public static Func<LanvoraWorkbook, int, string> SameColumnReferenceFormulaCreator(string name, bool isPositive = true)
        {
            // The name is looked up each time the returned function runs, not when it is created.
            // The resulting text therefore depends on the workbook at the moment ModifyRow applies
            // it.
            return new Func<LanvoraWorkbook, int, string>((w, c) =>
            {
                var range = w.Workbook.GetRangeByName(name);

                if (range != null)
                {
                    // With a name on row 40, column 6 and isPositive false, the function returns
                    // "=-F40".
                    var minus = isPositive ? string.Empty : "-";
                    return "=" + minus + range.ChangeColumns(c).GetAddress(false, false);
                }

                // A missing name yields an empty string, not null, so assigning it as a formula
                // clears the cell.
                return string.Empty;
            });
        }

        public string GetSameColumnReferenceFormula(IWorksheet worksheet, int column, int[] rowsToRef, bool applyNegativeSignsToAllReferences = false)
        {
            return "=" + GetCellReferenceString(worksheet, column, rowsToRef, applyNegativeSignsToAllReferences);
        }

        /// <summary>
        /// The bool comes before the params array, so callers must pass it positionally to list row
        /// names.
        /// </summary>
        public string GetSameColumnReferenceFormula(IWorksheet worksheet, int column, bool applyNegativeSignsToAllReferences = false,
            params string[] namesOfRowsToReference)
        {
            // Names that no longer exist, or that sit on another worksheet, are dropped silently.
            // Null is returned only when none are left.
            var rowsToRef = namesOfRowsToReference.Select(n => this.lanvoraWorkbook.Workbook.GetRangeByName(n))
                .Where(r => r != null && r.Worksheet.Name == worksheet.Name).Select(r => r.Row);

            if (rowsToRef.Any() == false) return null;

            return GetSameColumnReferenceFormula(worksheet, column, rowsToRef.ToArray(), applyNegativeSignsToAllReferences);
        }
        
        public string GetCellReferenceString(IWorksheet worksheet, int column, int[] rowsToRef, bool applyNegativeSignsToAllReferences = false)
        {
            // With negatives, every address is subtracted and the text starts with a minus. Rows
            // 10, 11 and 12 in column 4 give "-D10-D11-D12". Without negatives they give
            // "D10+D11+D12". An empty array gives "" or "-".
            var minus = applyNegativeSignsToAllReferences ? "-" : string.Empty;
            var rows = string.Join(applyNegativeSignsToAllReferences ? "-" : "+", rowsToRef.Select(r => worksheet.GetCell(r, column).GetAddress(false, false)));

            return minus + rows;
        }

        public string AddSameColumnReferenceToExistingFormula(string rowNameForExistingFormula, int column, string rowToAddReferenceFor,
            bool applyNegativeSignToReference = false)
        {
            return AddSameColumnReferenceToExistingFormula(rowNameForExistingFormula, column, new List<string>() { rowToAddReferenceFor }, 
                applyNegativeSignToReference);
        }

        public string AddSameColumnReferenceToExistingFormula(string rowNameForExistingFormula, int column, IEnumerable<string> rowsToAddReferencesFor,
            bool applyNegativeSignToAllReferences = false)
        {
            // Only the text of the new formula is returned; the cell itself is not written here.
            var cell = this.lanvoraWorkbook.Workbook.GetRangeByName(rowNameForExistingFormula).ChangeColumns(column);

            var existingFormula = cell.Formula?.ToString();

            // A cell with no formula gives null rather than a formula built on nothing.
            if (existingFormula == null) return null;

            var rows = rowsToAddReferencesFor.Select(r => this.lanvoraWorkbook.Workbook.GetRangeByName(r).Row).ToArray();

            var restOfFormula = GetCellReferenceString(cell.Worksheet, column, rows, applyNegativeSignToAllReferences);

            // No "+" is added in the negative case, because GetCellReferenceString already starts
            // with "-". "=D5" with rows 7 and 8 becomes "=D5+D7+D8", or "=D5-D7-D8" with
            // negatives.
            var connector = !applyNegativeSignToAllReferences ? "+" : string.Empty;

            return existingFormula + connector + restOfFormula;
        }

        /// <param name="indexAnnualCell">Pass in the index of the first subperiod</param>
        /// <returns>returns e.g. D54,E54</returns>
        /// <remarks>We cannot derive the index from columns; ordering not valid in Group C and D - who knows what other Custom categories.</remarks>
        public string GetCellListOfSubPeriodAddresses(IRange indexAnnualCell)
        {
            // Each sub-period's column comes from its header cell, not from column arithmetic. The
            // addresses follow the order of SubPeriods, and the row is that of the index cell.
            var annualPeriod = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(indexAnnualCell.Column);

            if (annualPeriod?.HasSubPeriods == true)
            {
                // Sub-periods are joined with commas, so the result fits inside SUM(...) or
                // AVERAGE(...) as a list of arguments.
                return string.Join(",", annualPeriod.SubPeriods.Select(p => this.lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(p)
                    .ChangeRows(indexAnnualCell.Row).GetAddress(false, false)));
            }

            return null;
        }

        public string GetCellListOfLtmAddresses(IRange indexCell)
        {
            // The column manager picks the last-twelve-months periods for the period of this
            // column. A null or empty result gives null.
            var period = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(indexCell.Column);
            var ltmPeriods = this.lanvoraWorkbook.Model.ColumnManager.GetLastTwelveMonths(period);

            if (ltmPeriods.IsNullOrEmpty()) return null;

            return string.Join(",", ltmPeriods.Select(p => p.GetRowCell(indexCell.Row).GetAddress(false, false)));
        }

        public string GetSumOfLtmFormula(IRange indexCell)
        {
            var cellList = GetCellListOfLtmAddresses(indexCell);

            if (cellList == null) return null;

            // A single address needs no SUM, so one period returns just its address and two or
            // more return "SUM(a,b,...)". No leading "=" is added.
            if (cellList.Contains(","))
                return string.Format("SUM({0})", cellList);

            return cellList;
        }

        /// <param name="indexAnnualCell">Index of the first subperiod.</param>
        /// <returns>if a sub-period is "" will return n/a, but if the two sub-periods are numbers returns a number.</returns>
        public string GetConditionalSumOfSubPeriodString(IRange indexAnnualCell)
        {
            // Returns null when the column has no period or the period has no sub-periods.
            var annualPeriod = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(indexAnnualCell.Column);

            if (annualPeriod == null) return null;

            var subPeriodList = annualPeriod.SubPeriods.Select(p => this.lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(p)
                .ChangeRows(indexAnnualCell.Row).GetAddress(false, false)).ToList();

            if (subPeriodList.Count == 0) return null;
            
            // For sub-periods in D and E on row 54, the result is
            // IF(OR(ISBLANK(D54),ISBLANK(E54)),"n/a",SUM(D54,E54)). Any blank sub-period turns the
            // total into n/a.
            var boolList = subPeriodList.Select(s => "ISBLANK(" + s + ")");

            var orBuilder = new StringBuilder();

            orBuilder.Append("IF(OR(");

            orBuilder.Append(string.Join(",", boolList));

            orBuilder.Append("),\"n/a\",SUM(" + GetCellListOfSubPeriodAddresses(indexAnnualCell) + "))");

            return orBuilder.ToString();
        }

        public string GetConditionalSumOfSubPeriodFormula(IRange indexAnnualCell)
        {
            var formulaString = GetConditionalSumOfSubPeriodString(indexAnnualCell);
            
            if (formulaString == null) return null;

            return "=" + formulaString;
        }

        public string GetDaysInPeriodDividedByDaysInYearNormalizer(int column)
        {
            // Returns "*" plus the ratio so it can be appended straight onto another formula, for
            // example "*D8/F8". For annual periods it returns an empty string, so nothing is
            // appended.
            var dividedString = GetDaysInPeriodDividedByDaysInYearString(column);

            if (String.IsNullOrEmpty(dividedString)) return string.Empty;

            return "*" + dividedString;
        }

        public string GetDaysInYearDividedByDaysInPeriodNormalizer(int column)
        {
            var dividedString = GetDaysInYearDividedByDaysInPeriodString(column);

            if (String.IsNullOrEmpty(dividedString)) return string.Empty;

            return "*" + dividedString;
        }

        /// <remarks>The model must be populated with a date row.</remarks>
        public string GetDaysInPeriodDividedByDaysInYearString(int column)
        {
            // A row named MO_Common_FPDays must exist; otherwise daysRow is null when a non-annual
            // period reaches the next lines.
            var targetPeriod = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(column);

            var annualPeriod = targetPeriod.AnnualPeriod;

            // Annual periods, or periods without an annual period, get an empty string. For a
            // quarter in column D whose year is in column F, with the days row at 8, the result is
            // "D8/F8".
            if (!(targetPeriod.IsAnnual) && annualPeriod != null)
            {               
                var daysRow = this.lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");

                var daysInPeriodNumeratorCell = daysRow.ChangeColumns(column);
                var daysInFiscalYearDenominatorCell = this.lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(annualPeriod).ChangeRows(daysRow.Row);

                return daysInPeriodNumeratorCell.GetAddress(false, false) + "/" + daysInFiscalYearDenominatorCell.GetAddress(false, false);
            }

            return string.Empty;
        }

        public string GetDaysInPeriodDividedByDaysInParentPeriodString(int column)
        {
            // Uses the direct parent instead of the annual period, so a quarter nested in a half
            // is divided by the half's days. Annual periods are not filtered out; only a missing
            // parent gives the empty string.
            var parentPeriod =
                this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(column).ParentPeriod;

            if (parentPeriod != null)
            {
                var daysRow = this.lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");

                var daysInPeriodNumeratorCell = daysRow.ChangeColumns(column);
                var daysInFiscalYearDenominatorCell = this.lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(parentPeriod).ChangeRows(daysRow.Row);

                return daysInPeriodNumeratorCell.GetAddress(false, false) + "/" + daysInFiscalYearDenominatorCell.GetAddress(false, false);
            }

            return string.Empty;
        }
        public string GetDaysInYearDividedByDaysInPeriodString(int column)
        {
            // Inverse of GetDaysInPeriodDividedByDaysInYearString: with the same layout it returns
            // "F8/D8", which scales a period value up to a full year.
            var targetPeriod = this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(column);

            var annualPeriod = targetPeriod.AnnualPeriod;

            if (!(targetPeriod.IsAnnual) && annualPeriod != null)
            {
                var daysRow = this.lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays");

                var daysInFiscalYearNumeratorCell = this.lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(annualPeriod).ChangeRows(daysRow.Row);
                var daysInPeriodDenominatorCell = daysRow.ChangeColumns(column);

                return daysInFiscalYearNumeratorCell.GetAddress(false, false) + "/" + daysInPeriodDenominatorCell.GetAddress(false, false);
            }

            return string.Empty;
        }

        public string GetMonthsInPeriodString(int column)
        {

            var period =
                this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(column);

            // Annual periods are taken as 12 months. Any other period becomes its share of the
            // year's days times 12, for example "D8/F8*12".
            if (period.IsAnnual)
            {
                return "12";
            }

            var daysInPeriodDividedByDaysInFiscalYear = GetDaysInPeriodDividedByDaysInYearString(column);
            
            return daysInPeriodDividedByDaysInFiscalYear + "*12";
        }
        
        /// <param name="rowsToSubtractFromTotal">Should be SUM((a:b)) not SUM((c:y))+SUM((d:z)), because for debugging purposes we want Excel
        ///     to show to us which cells were all ADDED that led to the total cell.</param>
        public string GetVerticalBackoutFormula(IWorksheet worksheet, int column, int totalValueRow, int[] rowsToSubtractFromTotal)
        {
            // The total cell followed by each subtracted row, with no leading "=". Total row 30
            // with rows 20 and 21 in column 4 gives "D30-D20-D21".
            return worksheet.GetCell(totalValueRow, column).GetAddress(false, false) + GetCellReferenceString(worksheet, column, rowsToSubtractFromTotal, true);
        }

        public OpResult AllRequiredNamedRangesExist(IList<string> requiredNamedRanges,
            string additionalErrorMessageDetail = null)
        {
            OpResult result = new OpResult();
            // Every name is checked, so one error lists all missing names, not just the first.
            var missingNames = requiredNamedRanges.Where(n => lanvoraWorkbook.Workbook.GetRangeByName(n) == null).ToList();

            if (missingNames.Any())
            {
                // Any extra detail is placed after a blank line. The operation is still marked
                // complete below, so callers must inspect the messages to see whether the check
                // failed.
                var error = new Error("All Required Named Ranges Exist Error", "The following names are missing or refer to a deleted row:" +
                    Environment.NewLine + String.Join(Environment.NewLine, missingNames) +
                    (additionalErrorMessageDetail != null ? "\n\n" + additionalErrorMessageDetail : null), false);
                result.AddUserMessage(error);
            }

            result.SetOperationComplete();

            return result;
        }

        public OpResult NoForbiddenDefinedNamesExist(IList<string> forbiddenNamesThatShouldNotExist)
        {
            OpResult result = new OpResult();
            // The mirror of AllRequiredNamedRangesExist: a name fails here if it already resolves.
            var presentForbiddenNames = forbiddenNamesThatShouldNotExist.Where(n => lanvoraWorkbook.Workbook.GetRangeByName(n) != null).ToList();

            if (presentForbiddenNames.Any())
            {
                var error = new Error("Names Already Exist Error", "The following names already exist within the workbook:" +
                    Environment.NewLine + String.Join(Environment.NewLine, presentForbiddenNames), false);
                result.AddUserMessage(error);
            }
            result.SetOperationComplete();

            return result;
        }

        public OpResult AddBlockOfRowsBelow(string rowToAddRowsBelow, List<string> namesOfRowsToAdd)
        {
            var range = this.lanvoraWorkbook.Workbook.GetRangeByName(rowToAddRowsBelow);

            // A missing anchor name is reported as an error result instead of throwing.
            if (range == null) return new OpResult(new Error("Error Adding Rows", "Could not find the anchor row to add rows below: " + rowToAddRowsBelow));

            return AddBlockOfRowsBelow(range.Worksheet, range.Row, namesOfRowsToAdd);
        }

        public OpResult AddBlockOfRowsBelow(IWorksheet worksheet, int rowNumberToAddRowsBelow, List<string> namesOfRowsToAdd)
        {
            OpResult result = new OpResult();

            // Records whether the anchor row's bottom edge in column 1 is heavier than a hairline,
            // because inserting rows beneath it affects that edge.
            bool hasDoubleBorder =
                worksheet.GetCell(rowNumberToAddRowsBelow, 1).Borders.IndexedBorders[BorderIndex.xlEdgeBottom].LineWeightStyle !=
                LineWeightStyle.xlHairline;
            // lastCol limits the border edits below to columns 1 through lastCol.
            int lastCol = worksheet.GetLastColumnNumber(5);
            // Rows are inserted one at a time at anchor+1+i, so each new row lands below the one
            // before. With anchor 10 and three names the rows are 11, 12 and 13, in list order.
            for (int i = 0; i < namesOfRowsToAdd.Count; i++)
            {
                //inserted rows will be pushed DOWN from the insertion of the previous row
                int indexOfRowToAdd = rowNumberToAddRowsBelow + 1 + i;
                //insert one row and apply and remove borders ACROSS openpyxl does not apply borders correctly by range.
                worksheet.InsertRow(indexOfRowToAdd);
                // Each new row has its top and bottom edges cleared across the block, so no border
                // carries into it from its neighbours.
                worksheet.GetRange(indexOfRowToAdd, 1, indexOfRowToAdd, lastCol).RemoveBorders(
                    BorderIndex.xlEdgeTop,
                    BorderIndex.xlEdgeBottom
                    );
                // Null or empty entries leave a row unnamed, which is how AddBlockOfRowsBlow adds
                // plain rows.
                if (!string.IsNullOrEmpty(namesOfRowsToAdd[i]))
                {
                    worksheet.GetCell(indexOfRowToAdd, 1).EntireRow.AddNameToWorkbookScope(namesOfRowsToAdd[i]);
                }
            }

            //if bottom of rowNumberToAddRowsBelow had a double border, having inserted rows under that row will have removed that double border
            //so we need to re-apply the border

            if (hasDoubleBorder)
            {
                // The restored edge uses medium weight, whatever weight was there before.
                worksheet.GetRange(rowNumberToAddRowsBelow, 1, rowNumberToAddRowsBelow, lastCol).ApplyBorders(
                    new[] { BorderIndex.xlEdgeBottom }, LineWeightStyle.xlMedium);
            }

            result.SetOperationComplete();
            return result;
        }

        public OpResult AddBlockOfRowsBlow(IWorksheet worksheet, int rowNumberToAddRowsBelow, int numRowsToAdd)
        {
            // new string[n] holds n nulls, so n unnamed rows are inserted.
            return AddBlockOfRowsBelow(worksheet, rowNumberToAddRowsBelow,  new string[numRowsToAdd].ToList());
        }

        public void AddOrMoveStockHighLowAverageToggle(IRange cellToAddToggleTo, string definedName)
        {
            if (cellToAddToggleTo == null) throw new ArgumentNullException("cellToAddToggleTo");

            // The validation list below refers to tb_ValuationToggle, so the method throws instead
            // of creating a list that points at a missing name.
            if (!(this.workbook.CheckNameExists("tb_ValuationToggle")))
            {
                throw new InvalidOperationException("tb_ValuationToggle does not exist.");
            }

            // When the name already exists, the old cell is stripped of its list and contents, and
            // the cell to its left takes the old cell's number format. The move case depends on
            // this order.
            if (workbook.CheckNameExists(definedName))
            {
                //move existing toggle to this new location
                var existingToggle = workbook.GetRangeByName(definedName);
                existingToggle.RemoveDataValidation();
                existingToggle.ClearContents();
                existingToggle.Offset(0, -1).NumberFormat = existingToggle.NumberFormat;
            }

            // OFFSET(tb_ValuationToggle, 1, 0, 3, 1) selects the three cells starting one row
            // below that name in the same column, and those cells become the dropdown choices.
            cellToAddToggleTo.AddValidationList("=OFFSET(tb_ValuationToggle, 1, 0, 3, 1)");
            cellToAddToggleTo.FontColor = GardaNia.ColorLibrary.LanvoraDefaultFont.AssumptionValue;

            cellToAddToggleTo.AddNameToWorkbookScope(definedName);
            //this numberformats tells the user that the values that will show up should not be edited
            cellToAddToggleTo.Offset(0, -1).NumberFormat = "_($* 0.00_);_($* (0.00);_($* \"-\"??_);_(@ *  \"Toggle  >>>\"_)";

            // Starts the toggle on "Avg" so formulas that read it have a value straight away.
            cellToAddToggleTo.Value = "Avg";

            // Only widens the column, never narrows it.
            if (cellToAddToggleTo.ColumnWidth < 8.5)
                cellToAddToggleTo.ColumnWidth = 8.5; //consistent with "General Company Info" cells
        }

        public OpResult AddBlockOfRowsAsNewSection(string sectionHeaderNameForSectionToAddBelow,
            string newSectionHeaderName, string newSectionHeaderDescription,
            List<string> namesOfRowsInSectionToAdd)
        {
            OpResult result = new OpResult();
            // The anchor is the last blank row of the named section. Without one the method stops
            // with an error result before changing the sheet.
            IRange lastBlankRowInSection = RangeTools.FindLastBlankRowInSection(sectionHeaderNameForSectionToAddBelow, this.lanvoraWorkbook);

            if (lastBlankRowInSection == null)
            {
                result.AddUserMessage(new Error("Error Adding Section", "Could not find the last row in the section specified by the section header "
                    + sectionHeaderNameForSectionToAddBelow + "."));
                return result;
            }

            // Worked layout: last blank row 50 gives a header at 51, three rows at 52 to 54, and a
            // new empty row at 55.
            var rowNumberForNewSectionHeader = lastBlankRowInSection.Row + 1;

            // insert row above of new section --> Formatting will be moved to the rows below when row is added.
            lastBlankRowInSection.Worksheet.InsertRow(rowNumberForNewSectionHeader);

            // add section header to blank row
            var newSectionHeaderCell = lastBlankRowInSection.Offset(1, 0).EntireRow;
            // The header's whole row is named first, because AddBlockOfRowsBelow looks it up by
            // that name to find where to insert.
            newSectionHeaderCell.AddNameToWorkbookScope(newSectionHeaderName);

            AddBlockOfRowsBelow(newSectionHeaderName, namesOfRowsInSectionToAdd);

            // insert row below new section --> Formatting will be moved correctly to the new rows.
            var rowNumberForNewEmptyRowAfterSection = rowNumberForNewSectionHeader + namesOfRowsInSectionToAdd.Count + 1;
            // The trailing empty row's index counts the header plus every inserted row.
            lastBlankRowInSection.Worksheet.InsertRow(rowNumberForNewEmptyRowAfterSection);

            //FORMAT the Header Row: Background Grey, Number Format None, Bold, Font Color White
            var sectionHeaderFormatRange = (newSectionHeaderCell as IRange).ChangeColumns(1,
                        this.lanvoraWorkbook.GetStandardWorksheetByRange(newSectionHeaderCell).GetLastColumnNumber(false));

            sectionHeaderFormatRange.FontColor = GardaNia.ColorLibrary.LanvoraDefaultFont.Header;
            sectionHeaderFormatRange.InteriorColor = GardaNia.ColorLibrary.LanvoraDefaultInterior.Header;
            sectionHeaderFormatRange.FontBold = true;
            sectionHeaderFormatRange.NumberFormat = "_(* #,##0_);_(* (#,##0);_(* \"-\"??_);_(@_)";

            var sectionHeaderColumnAFormatRange = (newSectionHeaderCell as IRange).ChangeColumns(1);

            // Column A carries the visible description, while the row's name is set separately
            // above.
            sectionHeaderColumnAFormatRange.Value = newSectionHeaderDescription;
            sectionHeaderColumnAFormatRange.IndentLevel = 0;

            result.SetOperationComplete();

            return result;
        }

        /// <remarks>
        /// Wanted to use params or extension method to ShapeSpotCheck(string propertyName), but wouldn't preserve explicit ordering of assigning properties--
        /// there may be reliance on that explicit order somehow.
        /// So instead pass workingRangeFormula and then static LanvoraWorkbook.SameWorksheetReferenceFormula().
        /// First handles setting the WorkingRange formula if workingRangeFormula is not null.
        /// If to use the other formula parameters, must first pass workingRangeFormula, passing null if we don't want Working Range formula set.
        /// </remarks>
        public void ModifyRow(IWorksheet worksheet, int rowNumber,
            string columnAFormula = null, int? indentLevel = null, Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
             Func<LanvoraWorkbook, int, string> entireForecastRangeFormula = null,
             Func<LanvoraWorkbook, int, string> entireForecastRangeValue = null,
             Func<LanvoraWorkbook, int, string> forecastAssumptionCellFormula = null,  /*e.g. =~pref_mom, for a ShapeSpotCheck of NI(LO)/NI to mirror pref_mom value*/
             Func<LanvoraWorkbook, int, string> forecastAssumptionCellValue = null, object forecastValues = null, string numberFormat = null,
            bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            bool? halveRowHeightOfRowAbove = null, Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true,
            string definedNameForRow = null, bool checkCellIsEmpty = false)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");

            // The central row editor. Steps run in a fixed order and later steps overwrite earlier
            // ones on shared cells: working-range formula, assumption formulas, assumption values,
            // forecast-range formula, forecast-range values, then forecastValues and the default
            // forecasting option.
            var columnACell = worksheet.GetCell(rowNumber, 1);

            if (definedNameForRow != null)
            {
                // The name is added before any content is written, so helpers that resolve it by
                // name see the right row.
                worksheet.GetCell(rowNumber, 1).EntireRow.AddNameToWorkbookScope(definedNameForRow);
            }

            // A column A formula takes precedence over columnAText, and Calculate refreshes it at
            // once.
            if (columnAFormula != null)
            {
                columnACell.Formula = columnAFormula;
                columnACell.Calculate();
            }
            else if (columnAText != null)
            {
                columnACell.Value = columnAText;
            }
            if (indentLevel != null)
            {
                columnACell.IndentLevel = (int)indentLevel;
            }

            // workingRange comes from RangeTools for this row, while entireRow runs from column 1
            // to the model's last column. Row-wide styles use entireRow and number format or
            // alignment use workingRange.
            var workingRange = RangeTools.GetEntireWorkingRange(columnACell, this.lanvoraWorkbook.Model);
            var entireRow = workingRange.ChangeColumns(1, this.lanvoraWorkbook.Model.GetLastColumnNumber());

            if (workingRangeFormula != null)
            {
                // In annualOnly mode, annual columns get the formula and every other column is
                // cleared. checkCellIsEmpty and the quarter rule below do not apply in this
                // branch.
                if (annualOnly)
                {
                    workingRange.GetCells().Where(c => this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(c.Column).IsAnnual)
                        .ToList().ForEach(c => c.Formula = workingRangeFormula(this.lanvoraWorkbook, c.Column));

                    workingRange.GetCells().Where(c => !(this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(c.Column).IsAnnual))
                    .ToList().ForEach(c => c.ClearContents());
                }
                else
                {
                    foreach (var cell in workingRange.GetCells())
                    {
                        // With checkCellIsEmpty set, empty cells stay empty and only cells that
                        // already hold content get the formula.
                        if (checkCellIsEmpty && cell.IsEmpty())
                        {
                            continue;
                        }

                        // In the five-column layout with quarters assumed blank, quarter columns
                        // get a null formula instead of the row formula.
                        if (this.lanvoraWorkbook.Model.ColumnManager.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns
                            && assumeQPeriodInQhfyAreBlank)
                        {
                            if (this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(cell.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                            {
                                cell.Formula = null;
                                continue;
                            }
                        }

                        cell.Formula = workingRangeFormula(this.lanvoraWorkbook, cell.Column);
                    }
                }
            }

            if (forecastAssumptionCellFormula != null) //should handle being called after workingRangeFormula, in case is overriding it
            {
                // Only forecast assumption columns are affected, filtered the same way as in
                // GetForecastAssumptionCells.
                GetForecastAssumptionCells(columnACell, assumeQPeriodInQhfyAreBlank).ForEach(c =>
                        { c.Formula = forecastAssumptionCellFormula(this.lanvoraWorkbook, c.Column); }
                            );
            }

            if (forecastAssumptionCellValue != null) //should handle being called after workingRangeFormula, in case is overriding it
            {
                GetForecastAssumptionCells(columnACell, assumeQPeriodInQhfyAreBlank).ForEach(c =>
                {
                    var value = forecastAssumptionCellValue(this.lanvoraWorkbook, c.Column);
                    double x;
                    // Numeric text is stored as a number and anything else as text, so "0.05"
                    // becomes 0.05 while "n/a" stays a string.
                    var isNumber = Double.TryParse(value, out x);
                    c.Value = isNumber ? x : (object)value;
                }
                            );
            }

            if (entireForecastRangeFormula != null)
            {
                // Covers the whole forecast range, not only assumption columns, and blanks quarter
                // cells under the same rule as the working range.
                RangeTools.GetForcastedWorkingRange(columnACell, this.lanvoraWorkbook.Model).GetCells().ToList().ForEach(c =>
                {
                    if (this.lanvoraWorkbook.Model.ColumnManager.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns
                        && assumeQPeriodInQhfyAreBlank)
                    {
                        if (this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(c.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                        {
                            c.Formula = null;
                            return;
                        }
                    }
                    c.Formula = entireForecastRangeFormula(this.lanvoraWorkbook, c.Column);
                }
                            );
            }

            if (entireForecastRangeValue != null)
            {
                // Same parsing as the assumption values: numeric strings become doubles and
                // quarter cells in the five-column layout are set to null.
                RangeTools.GetForcastedWorkingRange(columnACell, this.lanvoraWorkbook.Model).GetCells().ToList().ForEach(c =>
                {
                    if (this.lanvoraWorkbook.Model.ColumnManager.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns
                        && assumeQPeriodInQhfyAreBlank)
                    {
                        if (this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(c.Column).PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                        {
                            c.Value = null;
                            return;
                        }
                    }
                    var value = entireForecastRangeValue(this.lanvoraWorkbook, c.Column);
                    double x;
                    var isNumber = Double.TryParse(value, out x);
                    c.Value = isNumber ? x : (object)value;
                }
                            );
            }


            if (rowFontColor != null)
            {
                entireRow.FontColor = rowFontColor.Value;
            }
            if (rowInteriorColor != null)
            {
                entireRow.InteriorColor = rowInteriorColor.Value;
            }
            if (workingRangeAlignment != null)
            {
                workingRange.HorizontalAlignment = workingRangeAlignment.Value;
            }
            if (topBorder != null)
            {
                if ((bool)topBorder)
                {
                    entireRow.ApplyBorder(BorderIndex.xlEdgeTop);
                }
                else
                {
                    entireRow.RemoveBorders(BorderIndex.xlEdgeTop);
                }
            }
            if (bottomBorder != null)
            {
                if ((bool)bottomBorder)
                {
                    entireRow.ApplyBorder(BorderIndex.xlEdgeBottom);
                }
                else
                {
                    entireRow.RemoveBorders(BorderIndex.xlEdgeBottom);
                }
            }
            // True sets the row above to height 7.5; false leaves it unchanged.
            if (halveRowHeightOfRowAbove != null)
            {
                if ((bool)halveRowHeightOfRowAbove)
                    workingRange.ChangeRows(entireRow.Row - 1).RowHeight = 7.5;
            }
            if (numberFormat != null)
            {
                workingRange.NumberFormat = numberFormat;
            }
            if (bold != null)
            {
                entireRow.FontBold = (bool)bold;
            }
            if (italic != null)
            {
                entireRow.FontItalic = (bool)italic;
            }
            if (underlined != null)
            {
                entireRow.FontUnderline = (bool)underlined;
            }
            if (columnAFormat != null)
            {
                columnACell.NumberFormat = columnAFormat;
            }
            if (columnAComment != null)
            {
                columnACell.AddCommentWithHeader("Lanvora:", columnAComment);
            }
            if (group != null)
            {
                if ((bool)group)
                    workingRange.Worksheet.GroupRow(workingRange.Row);
                else
                    workingRange.Worksheet.UngroupRow(workingRange.Row);
            }
            if (forecastValues != null)
            {
                // roundToDecimal is null here, so numbers are stored unrounded and strings are
                // parsed only to check whether they are numeric.
                SetForecastValue(workingRange, (object)forecastValues, roundToDecimal: null, forecastInHPeriodsInQhfy: assumeQPeriodInQhfyAreBlank);
            }
            // Runs last, so the Default option overwrites any forecastValues with the latest
            // historical value rounded to 2 decimals.
            if (forecastingOption == TemplateModificationTools.ModifyRowForecastingOption.Default)
            {
                SetForecastValueBasedOnLatestHistoricalValue(workingRange, 2, assumeQPeriodInQhfyAreBlank);
            }
        }

        public void ModifyRow(string definedName, WorkingRangeFormula workingRangeFormula, object forecastValues = null,
            string columnAFormula = null, int? indentLevel = null, string numberFormat = null,
            bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            // The WorkingRangeFormula object writes the formulas itself and no Func is passed on.
            // When the name is not on a standard worksheet, that step is skipped but formatting is
            // still applied.
            if (workingRangeFormula == null) throw new ArgumentNullException("workingRangeFormula");

            var range = this.workbook.GetRangeByName(definedName);
            var worksheet = range.Worksheet;
            var model = this.lanvoraWorkbook.GetStandardWorksheetByRange(range);
            var row = range.Row;

            if (model != null)
            {
                workingRangeFormula.Apply(model, row, assumeQPeriodInQhfyAreBlank);
            }

            ModifyRow(worksheet, row, columnAFormula, indentLevel, forecastValues: forecastValues, numberFormat: numberFormat, bold: bold, italic: italic,
                underlined: underlined, annualOnly: annualOnly, columnAFormat: columnAFormat, group: group, columnAText: columnAText,
                columnAComment: columnAComment, topBorder: topBorder, bottomBorder: bottomBorder, 
                rowFontColor: rowFontColor, rowInteriorColor: rowInteriorColor, workingRangeAlignment: workingRangeAlignment, forecastingOption: forecastingOption,
                assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank);
        }

        public void ModifyRow(string definedName, string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null, Func<LanvoraWorkbook, int, string> forecastValuesFormula = null,
             Func<LanvoraWorkbook, int, string> forecastAssumptionCellValue = null,
             Func<LanvoraWorkbook, int, string> entireForecastRangeFormula = null, 
            object forecastValues = null, string numberFormat = null, bool? bold = null, bool? italic = null, bool? underlined = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null,
            bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true, bool skipCellIfEmpty = false, int rowNumberOffset = 0)
        {
            // forecastValuesFormula is forwarded as the assumption-cell formula. rowNumberOffset
            // edits a row relative to the named one, so 1 targets the row just below it.
            var worksheet = this.workbook.GetRangeByName(definedName).Worksheet;
            var row = this.workbook.GetRangeByName(definedName).Row + rowNumberOffset;

            ModifyRow(worksheet, row, columnAFormula, indentLevel, workingRangeFormula, entireForecastRangeFormula: entireForecastRangeFormula,
                forecastAssumptionCellFormula: forecastValuesFormula,
                forecastAssumptionCellValue: forecastAssumptionCellValue, forecastValues: forecastValues, numberFormat: numberFormat,
                bold: bold, italic: italic, underlined: underlined, annualOnly: annualOnly, columnAFormat: columnAFormat, group: group, columnAText: columnAText,
                columnAComment: columnAComment, topBorder: topBorder, bottomBorder: bottomBorder,
                rowFontColor: rowFontColor, rowInteriorColor: rowInteriorColor, workingRangeAlignment: workingRangeAlignment, forecastingOption: forecastingOption,
                assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank, checkCellIsEmpty: skipCellIfEmpty);
        }

        public void ModifyWorkingRangeFormula(string rowName, Func<LanvoraWorkbook, Period, string> formula, params PeriodCollection[] periods)
        {
            // A missing name or a sheet that is not a standard worksheet makes the method return
            // without doing anything.
            var range = this.lanvoraWorkbook.Workbook.GetRangeByName(rowName);

            if (range == null) return;
            
            var sheet = this.lanvoraWorkbook.GetStandardWorksheetByRange(range);

            if (sheet == null) return;

            var periodCollectionOrganizer = new PeriodCollectionOrganizer(sheet);

            // The chosen period collections are merged and Distinct drops duplicates, so a period
            // in two collections gets its formula once.
            var targetedPeriods = periods.SelectMany(p => periodCollectionOrganizer.PeriodCollectionDict[p]).Distinct().ToList();

            // The formula function receives the Period, while the overload below receives the
            // target cell.
            targetedPeriods.ForEach(p => p.GetRowCell(range.Row).Formula = formula(this.lanvoraWorkbook, p));
        }

        public void ModifyWorkingRangeFormula(string rowName, Func<LanvoraWorkbook, IRange,string> formula, params PeriodCollection[] periods)
        {
            var rangeToChange = this.lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            ModifyWorkingRangeFormula(rangeToChange, formula, periods);
        }

        public void ModifyWorkingRangeFormula(IRange range, Func<LanvoraWorkbook, IRange, string> formula, params PeriodCollection[] periods)
        {
            if (range == null) return;

            var sheet = this.lanvoraWorkbook.GetStandardWorksheetByRange(range);

            if (sheet == null) return;

            var periodCollectionOrganizer = new PeriodCollectionOrganizer(sheet);

            // Same selection of periods as the Period-based overload; the formula is then built
            // from each target cell.
            var targetedPeriods = periods.SelectMany(p => periodCollectionOrganizer.PeriodCollectionDict[p]).Distinct().ToList();

            targetedPeriods.Select(p => p.GetRowCell(range.Row)).ToList().ForEach(c => c.Formula = formula(this.lanvoraWorkbook, c));
        }


        public void MoveRow(IWorksheet worksheet, int fromRowNumber, int toRowNumber)
        {
            // Moving a row onto itself returns early instead of cutting it in place.
            if (fromRowNumber == toRowNumber) return;
            var toRowCell = worksheet.GetRange(toRowNumber, 1, toRowNumber, 1).EntireRow;
            worksheet.GetRange(fromRowNumber, 1, fromRowNumber, 1).EntireRow.Cut(toRowCell);
        }

        public void MoveRow(IWorksheet worksheet, string fromRowName, string toRowName)
        {
            // Both names are resolved through the worksheet's workbook, so either can be on any
            // sheet.
            var toRowCell = worksheet.Workbook.GetRangeByName(toRowName);
            worksheet.Workbook.GetRangeByName(fromRowName).Cut(toRowCell);
        }

        public void MoveRows(IRange fromRange, IRange toRange)
        {
            if (fromRange != null && toRange != null)
            {
                var fromRows = fromRange.RowsCount;
                var toRows = toRange.RowsCount;

                // The destination is resized to the source's height from its first row. Three
                // source rows onto a single row 40 become rows 40 to 42.
                if (fromRows != toRows) toRange = toRange.ChangeRows(toRange.Row, toRange.Row + fromRows - 1);

                fromRange.Cut(toRange);
            }
        }

        public void AddRowAbove(IWorksheet worksheet, int anchorRowNumber,
            string definedNameForAddedRow = null, string columnAFormula = null, int? indentLevel = null, Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
           Func<LanvoraWorkbook, int, string> forecastValuesFormula = null, object forecastValues = null, string numberFormat = null, bool? bold = null, bool? italic = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");

            // Inserting at the anchor's index puts the new row at that number and shifts the
            // anchor down one, so rowAbove is the new row.
            worksheet.InsertRow(anchorRowNumber);
            var rowAbove = anchorRowNumber;

            if (definedNameForAddedRow != null)
            {
                worksheet.GetCell(rowAbove, 1).EntireRow.AddNameToWorkbookScope(definedNameForAddedRow);
            }

            ModifyRow(worksheet, rowAbove, columnAFormula, indentLevel, workingRangeFormula, forecastAssumptionCellFormula: forecastValuesFormula,
                forecastValues: forecastValues, numberFormat: numberFormat, bold: bold, italic: italic,
                annualOnly: annualOnly, columnAFormat: columnAFormat, group: group,
                columnAText: columnAText, columnAComment: columnAComment, topBorder: topBorder, bottomBorder: bottomBorder,
                rowFontColor: rowFontColor, rowInteriorColor: rowInteriorColor, workingRangeAlignment: workingRangeAlignment,
                forecastingOption: forecastingOption, assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank);

        }

        public void AddRowAbove(string anchorRowName, string definedNameForAddedRow = null, string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null, object forecastValues = null, string numberFormat = null,
            bool? bold = null, bool? italic = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            // The name is resolved before the insert, so its row number is the anchor's position
            // before the shift.
            var worksheet = this.workbook.GetRangeByName(anchorRowName).Worksheet;
            var anchorRowNumber = this.workbook.GetRangeByName(anchorRowName).Row;
            
            AddRowAbove(worksheet, anchorRowNumber, definedNameForAddedRow, columnAFormula, indentLevel, workingRangeFormula, forecastValuesFormula,
                forecastValues, numberFormat, bold, italic, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder,
                rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        public void AddRowBelow(IWorksheet worksheet, int anchorRowNumber,
            string definedNameForAddedRow = null, string columnAFormula = null, int? indentLevel = null, Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
              Func<LanvoraWorkbook, int, string> forecastValuesFormula = null, object forecastValues = null,
            string numberFormat = null, bool? bold = null, bool? italic = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");

            // Inserting at anchor+1 places the new row directly below the anchor, which keeps its
            // number.
            worksheet.InsertRow(anchorRowNumber + 1);
            var rowBelow = anchorRowNumber + 1;

            if (definedNameForAddedRow != null)
            {
                worksheet.GetCell(rowBelow, 1).EntireRow.AddNameToWorkbookScope(definedNameForAddedRow);
            }

            ModifyRow(worksheet, rowBelow, columnAFormula, indentLevel, workingRangeFormula, forecastAssumptionCellFormula: forecastValuesFormula,
                forecastValues: forecastValues, numberFormat: numberFormat, bold: bold, italic: italic, annualOnly: annualOnly,
                columnAFormat: columnAFormat, group: group, columnAText: columnAText, columnAComment: columnAComment, topBorder: topBorder, bottomBorder: bottomBorder,
                rowFontColor: rowFontColor, rowInteriorColor: rowInteriorColor, workingRangeAlignment: workingRangeAlignment,
                forecastingOption: forecastingOption, assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank);
        }

        public void AddRowBelow(string anchorRowName, string definedNameForAddedRow = null, string columnAFormula = null, int? indentLevel = null,
            Func<LanvoraWorkbook, int, string> workingRangeFormula = null,
            Func<LanvoraWorkbook, int, string> forecastValuesFormula = null, object forecastValues = null,
            string numberFormat = null, bool? bold = null, bool? italic = null,
            bool annualOnly = false //Useful for rows like EC_DPS_, which have values in Q forecasted and subject to overry, but references in H & F
            , string columnAFormat = null, bool? group = null, string columnAText = null, string columnAComment = null, bool? topBorder = null, bool? bottomBorder = null,
            Color? rowFontColor = null, Color? rowInteriorColor = null, XlInterface.XlHorizontalAlignment? workingRangeAlignment = null,
            TemplateModificationTools.ModifyRowForecastingOption forecastingOption = TemplateModificationTools.ModifyRowForecastingOption.None,
            bool assumeQPeriodInQhfyAreBlank = true)
        {
            var worksheet = this.workbook.GetRangeByName(anchorRowName).Worksheet;
            var anchorRowNumber = this.workbook.GetRangeByName(anchorRowName).Row;

            AddRowBelow(worksheet, anchorRowNumber, definedNameForAddedRow, columnAFormula, indentLevel, workingRangeFormula, forecastValuesFormula,
                forecastValues, numberFormat, bold, italic, annualOnly, columnAFormat, group, columnAText, columnAComment, topBorder, bottomBorder,
                rowFontColor, rowInteriorColor, workingRangeAlignment, forecastingOption, assumeQPeriodInQhfyAreBlank);
        }

        /// <param name="rowAboveRowToAdd">rowAbove is the row number of the row immediately ABOVE where we want to insert another
        ///     row, which is AKA the "anchor" in openpyxl "insert_row()"</param>
        /// <remarks>Header expected to be added EmptyRow + HeaderRow</remarks>
        public void AddSectionHeader(IWorksheet worksheet, int rowAboveRowToAdd, string columnAText,
            string definedNameForAddedRow = null)
        {
            if (worksheet == null) throw new ArgumentNullException("worksheet");

            // Decides how many spacer rows to insert, so that in each branch the header lands
            // directly below an empty column-A row, except when the anchor is row 1.
            bool isColumnACurrentRowEmpty = worksheet.GetCell(rowAboveRowToAdd, 1).IsEmpty();
            bool isColumnACurrentMinusOneRowEmpty = rowAboveRowToAdd > 1 && worksheet.GetCell(rowAboveRowToAdd - 1, 1).IsEmpty();

            // When both the anchor and the row above hold content, two rows are inserted at the
            // anchor and the header is then added below the first of them, leaving an empty row
            // between it and the content above.
            if (rowAboveRowToAdd > 1 && !(isColumnACurrentRowEmpty) && !(isColumnACurrentMinusOneRowEmpty))
            {
                worksheet.InsertRows(rowAboveRowToAdd, 2);
            }
            else if (isColumnACurrentRowEmpty)
            {
                worksheet.InsertRow(rowAboveRowToAdd);
            }
            else
            {
                // The row above is already empty, so one row is inserted and the anchor is stepped
                // back to that empty row, so the header goes right under it.
                worksheet.InsertRow(rowAboveRowToAdd);
                rowAboveRowToAdd--;
            }

            // Header rows get indent 0, bold type and the library's header font and fill colours
            // across the entire row.
            AddRowBelow(worksheet, rowAboveRowToAdd, definedNameForAddedRow, indentLevel:0, 
                bold: true, italic: false, columnAText: columnAText,
                rowFontColor: GardaNia.ColorLibrary.LanvoraDefaultFont.Header,
                rowInteriorColor: GardaNia.ColorLibrary.LanvoraDefaultInterior.Header
                );
        }


        public void AddGeneralTableItem(IRange rangeToInsertBelow, string columnAText, string definedName, object value = null, string formula = null)
        {
            if (rangeToInsertBelow == null) throw new ArgumentNullException("rangeToInsertBelow");
            // Only rows on the Model sheet are accepted; the check compares sheet names.
            if (rangeToInsertBelow.Worksheet.Name != this.lanvoraWorkbook.Model.Name)
                throw new ArgumentException("Required range was not found on the Model tab.");

            var rowToInsertAt = rangeToInsertBelow.Row + 1;
            rangeToInsertBelow.Worksheet.InsertRow(rowToInsertAt);
            var cellToAdd = this.lanvoraWorkbook.Model.Worksheet.GetCell(rangeToInsertBelow.Row + 1, 1);
            cellToAdd.Value = columnAText;
            // The defined name goes on the column-B cell, which holds the value, while column A
            // holds the label.
            cellToAdd.Offset(0, 1).AddNameToWorkbookScope(definedName);
            if (value != null)
            {
                cellToAdd.Offset(0, 1).Value = value;
                cellToAdd.Offset(0, 1).Calculate();
            }
            // When both are given the formula is written after the value and replaces it.
            if (formula != null)
            {
                cellToAdd.Offset(0, 1).Formula = formula;
                cellToAdd.Offset(0, 1).Calculate();
            }
        }

        /// <param name="roundToDecimal">If the value passed is a double must specify. For certain assumption values, it may not make sense to round, hence there's this param.</param>
        public void SetForecastValue(IRange workingRow, object value, int? roundToDecimal = 2, bool forecastInHPeriodsInQhfy = true)
        {
            if (workingRow == null) throw new ArgumentNullException("workingRow");

            double? doubleValue = null;

            // Parsing happens only when rounding is requested or the value is text. For example,
            // "3.14159" with 2 decimals becomes 3.14, while a double with roundToDecimal null is
            // stored as it is.
            if (roundToDecimal != null || value is string)
            {
                double d;
                // Text that does not parse keeps doubleValue null, so the original object is
                // written unchanged.
                doubleValue = Double.TryParse(value?.ToString(), out d) ? (double?)d : null;

                if (doubleValue != null && roundToDecimal != null)
                {
                    doubleValue = Math.Round((double)doubleValue, (int)roundToDecimal);
                }
            }

            GetForecastAssumptionCells(workingRow, forecastInHPeriodsInQhfy).ForEach(c =>
            {
                c.Value = doubleValue != null ? (double)doubleValue : value;
                // Every written cell gets the assumption font colour to mark it as an input.
                c.FontColor = GardaNia.ColorLibrary.LanvoraDefaultFont.AssumptionValue;
            });
        }

        public void SetForecastValueBasedOnLatestHistoricalValue(IRange workingRow, int roundToDecimal, bool forecastInHPeriodsInQhfy)
        {
            var firstForecastedExpectedPeriod = RangeTools.GetFirstForecastedExpectedNonEmptyPeriod(this.lanvoraWorkbook.Model, forecastInHPeriodsInQhfy);

            //get the value in the latest column prior (get the previous historical column)! 
            //it is possible latest historical column IS empty, if the latest period added has column int above MRQ
            //in such a case, we go back to the next period with historical values
            var latestHistoricalPeriod = firstForecastedExpectedPeriod.GetPreviousPeriod(firstForecastedExpectedPeriod.NestedLevel);
            
            // Only the column of the latest historical period is used, and Calculate runs first so
            // Value reflects the current formula result.
            var latestHistoricalCell = workingRow.ChangeColumns(latestHistoricalPeriod.GetRowCell(5).Column);
            latestHistoricalCell.Calculate();
            var historicalValue = latestHistoricalCell.Value;

            //MRQ value is our latest historical value, check if it's not "0" otherwise use last historical value which is Dec-MinusFour
            if (historicalValue?.ToString() == "0")
            {
                // The fallback takes the last annual period at or before the MRQ column in
                // ColumnHeaders key order and reads its cell on this row without recalculating it.
                historicalValue = this.lanvoraWorkbook.Model.ColumnManager.ColumnHeaders.Keys
                    .Where(c => c is Period && (c as Period).IsAnnual && c.GetRowCell(5).Column <= this.lanvoraWorkbook.Meta.MrqColumnNumber)
                    .Last().GetRowCell(5)
                    .ChangeRows(workingRow.Row).Value;
            }

            SetForecastValue(workingRow, historicalValue, roundToDecimal, forecastInHPeriodsInQhfy);
        }

        public void SetForecastFormula(IRange row, string formula, bool forecastInHPeriodsInQhfy = true)
        {
            if (row == null) throw new ArgumentNullException("row");

            // The same formula text is written to every assumption cell without adjustment.
            GetForecastAssumptionCells(row, forecastInHPeriodsInQhfy).ForEach(c =>
            {
                c.Formula = formula;
            });
        }

        public List<IRange> GetForecastAssumptionCells(IRange row, bool forecastInHPeriodsInQhfy)
        {
            // Starts from the forecast range and keeps only columns the model treats as assumption
            // columns.
            var cells = RangeTools.GetForcastedWorkingRange(row, this.lanvoraWorkbook.Model).GetCells()
                .Where(c => this.lanvoraWorkbook.Model.IsAssumptionColumn(c.Column));

            if (this.lanvoraWorkbook.Model.ColumnManager.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns)
            {
                // True excludes quarter columns, so halves carry the forecast; false excludes half
                // columns instead. Other layouts keep every assumption column.
                var periodsToExclude = forecastInHPeriodsInQhfy ? PeriodTypeRelations.Quarter.PeriodTypeString : PeriodTypeRelations.Half.PeriodTypeString;

                return cells.Where(r => this.lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(r.Column).PeriodType != periodsToExclude).ToList();
            }

            return cells.ToList();
        }

        public StandardRowDefinition.QhfyPeriodCollectionType DetermineQhfyType()
        {
            // Layouts other than five columns always report QhfyAllStatementsEmptyInQ.
            if (this.lanvoraWorkbook.Model.ColumnManager.PeriodLayout != QuavaNix.ColumnManagement.Constants.PeriodLayout.FiveColumns)
            {
                return StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ;
            }

            //this pathway will never occur during process of doing build, only way to be triggered is Sub Completion after Initial Build

            var firstPeriodAfterMrq = this.lanvoraWorkbook.Model.ColumnManager.MostRecentPeriod.GetNextPeriod(2);

            // Reads the cell of the row named MO_RIS_NI_NONGAAP_Diluted in the column of the
            // period returned by MostRecentPeriod.GetNextPeriod(2). An empty cell there means
            // quarter data is treated as absent.
            var revenueItem = this.lanvoraWorkbook.Workbook.GetRangeByName("MO_RIS_NI_NONGAAP_Diluted").ChangeColumns(firstPeriodAfterMrq.GetRowCell(5).Column);

            if (revenueItem.IsEmpty()) return StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ;

            //if there is value, could be this PMS is only for adding a set of Q statements, but the actual Q data may not have updated yet
            //so may not be able to distinguish at this time
            return StandardRowDefinition.QhfyPeriodCollectionType.QhfyBsCfsEmptyInQ;
        }

        /// <param name="colADescription">This param is passed in rather than the rowName directly because rowNames are propagated automatically for some
        /// management sections, so the name of the check may actually change depending on placement of the row.</param>
        public bool RemoveInModelCheck(string colADescription)
        {
            // The match is a case-insensitive substring test on column A text, and only the first
            // matching row in the section is deleted.
            var modelChecksRows = RangeTools.GetRowsInSection("MO_Section_ModelChecks", this.lanvoraWorkbook);

            var rowWithSameColADescription =
                    modelChecksRows.EnumerableRows
                        .Where(r =>
                        {
                            var currRowDescription = r.ChangeColumns(1).Value?.ToString();
                            return currRowDescription == null ? false : currRowDescription.IndexOf(colADescription, StringComparison.OrdinalIgnoreCase) >= 0;
                        })
                        .FirstOrDefault();

            if (rowWithSameColADescription != null)
            {
                rowWithSameColADescription.Delete();
                return true;
            }
            return false;
        }

        /// <param name="precedent">Must just be precedent name (e.g. not appended with "MO_"). </param>
        public string RemovePrecedentFromArithmeticFormula(string formula, string precedent)
        {
            // Worked example: removing "b" from "=a+b-c" finds b at index 3, and the '+' before it
            // is removed with it, giving "=a-c".
            if (formula == null)
            {
                return null;
            }

            // The plain IndexOf test is only a quick exit. Whole-name matching is done by
            // IndexOfWholeReference below.
            if (precedent == null || formula.IndexOf(precedent) < 0) // precedent not present in formula
            {
                return formula;
            }

            // When a reference follows one of these operators, the operator is removed with it so
            // no dangling operator is left behind.
            List<Char> operatorWithTwoUsages = new List<Char> { '+', '-', '/', '*' };

            int precedentOperatorIndex;

            // Runs until no whole-name occurrence remains, so every occurrence of the precedent is
            // removed, not just the first.
            while ((precedentOperatorIndex = IndexOfWholeReference(formula, precedent)) >= 0)
            {
                // An index above 1 means the reference does not sit directly after the leading
                // "=".
                if (precedentOperatorIndex > 1)
                {
                    if (operatorWithTwoUsages.Contains(formula[precedentOperatorIndex - 1]))
                    {
                        formula = formula.Remove(precedentOperatorIndex - 1, precedent.Length + 1);
                        continue;
                    }
                    else //cannot remove operator, because the operator MUST mean "+" like "=(+a- a)"
                    {
                        // Anything other than an operator before the reference, such as "(", stays
                        // in place. "=(b)+c" becomes "=()+c" here and is tidied by the parenthesis
                        // pass.
                        formula = formula.Remove(precedentOperatorIndex, precedent.Length);
                    }
                }
                // Special edge cases where the deletion targets the start or end of a formula.
                // Only an issue when it's at the very beginning of the formula after the '='.
                // Checking for instances of the precedent at the end of the formula should never return negative.
                // If the precedent is in the middle of a formula e.g. "MO_RIS....+a~"
                // the index is not at the start of the formula therefore the operator needs to stay after removal.
                else
                {
                    // For a reference right after "=", the character that follows is removed too.
                    // "=a+b" without a becomes "=b", and "=b" without b becomes "=".
                    if (formula.EndsWith(precedent))
                    {
                        formula = formula.Remove(precedentOperatorIndex, precedent.Length);
                    }
                    else
                    {
                        formula = formula.Remove(precedentOperatorIndex, precedent.Length + 1);
                    }
                }
            }

            // '-' is left out so a leading minus survives as a sign.
            List<Char> operatorsLike_Minus = new List<Char> { '+', '/', '*' };

            // Continuing "=()+c": the empty pair follows "=", which is not an operator, so only
            // "()" goes, giving "=+c". The leading '+' is then removed, giving "=c".
            while (formula.Contains("()"))
            {
                int emptyParenthesisIndex = formula.IndexOf("()");

                if (emptyParenthesisIndex >= 1)
                {
                    if (operatorWithTwoUsages.Contains(formula[emptyParenthesisIndex - 1]))
                    {
                        formula = formula.Remove(emptyParenthesisIndex - 1, 3);
                    }
                    else
                    {
                        formula = formula.Remove(emptyParenthesisIndex, 2);
                    }
                }
                // Leading operators are stripped only inside this loop, so only formulas that had
                // empty parentheses get that cleanup.
                if (formula.Length >= 2 && operatorsLike_Minus.Contains(formula[1]))
                {
                    formula = formula.Remove(1, 1);
                }
            }

            //this handles when completely emptying a formula: =MO_RIS_...+a (delete a) ==> =+ --> = (delete +)
            if (formula.Length == 1)
                formula = "";

            return formula;
        }

        private static int IndexOfWholeReference(string formula, string precedent)
        {
            // The lookarounds reject a match that touches a letter, digit, underscore or dot.
            // Removing "a" from "=ab+a" skips "ab" and matches only the final "a".
            var match = Regex.Match(formula, @"(?<![A-Za-z0-9_.])" + Regex.Escape(precedent) + @"(?![A-Za-z0-9_.])");
            return match.Success ? match.Index : -1;
        }

        public void SetBackgroundColorForNonHeaderRow(QuavaNix.Construct.StandardWorksheet standardWorksheet, int row)
        {
            // Each cell from column 1 to the last column first gets the default background and is
            // then passed to the Columns formatter. Any column-specific colour the formatter sets
            // therefore wins.
            var columnFormatter = new Columns(standardWorksheet);

            standardWorksheet.Worksheet.GetRange(row, 1, row, standardWorksheet.GetLastColumnNumber()).GetCells().ToList().ForEach(c =>
            {
                c.InteriorColor = GardaNia.ColorLibrary.LanvoraDefaultInterior.Background;
                columnFormatter.SetInteriorColorColumns(c, row);
            });
        }
        

        /// <summary>
        /// Default makes ModifyRow seed forecast assumption cells from the latest historical value
        /// after every other step; None adds nothing.
        /// </summary>
        public enum ModifyRowForecastingOption
        {
            None = 0,
            Default = 1
        }
    }
}
