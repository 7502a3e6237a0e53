/*
 * Base for rules that fill one row's working-range columns with generated formulas. Subclasses
 * override formula delegates, and unoverridden ones fall back along a chain ending in BaseFormula,
 * which yields an empty string. Apply verifies required workbook names and then writes each
 * column's formula, chosen by historical or forecast, annual or sub-period, and whether the annual
 * period has sub-periods. CheckFormulasAreCorrect recomputes the same formulas and compares them
 * with the sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using ModelModification.Exceptions;
using XlInterface;

namespace ModelModification.WorkingRangeFormulas
{
    public abstract class WorkingRangeFormula
    {
        protected virtual Func<LanvoraWorkbook, int, string> BaseFormula =>
            (w, c) => string.Empty;

        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFormula => BaseFormula;

        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFyWithSubPeriodsFormula => HistoricalFormula;

        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFyWithoutSubPeriodsFormula => HistoricalFormula;

        protected virtual Func<LanvoraWorkbook, int, string> HistoricalSubPeriodsFormula => HistoricalFormula;

        protected virtual Func<LanvoraWorkbook, int, string> ForecastFormula => BaseFormula;

        protected virtual Func<LanvoraWorkbook, int, string> ForecastAssumptionFormula => ForecastFormula;

        protected virtual Func<LanvoraWorkbook, int, string> ForecastFyWithoutSubPeriodsFormula =>
            ForecastAssumptionFormula;

        protected virtual Func<LanvoraWorkbook, int, string> ForecastSubPeriodsFormula => ForecastAssumptionFormula;

        /// <summary>
        /// Annual forecast columns with sub-periods fall back to ForecastFormula. The other
        /// forecast cases go through ForecastAssumptionFormula first.
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastFyWithSubPeriodsFormula => ForecastFormula;

        protected virtual List<string> RequiredNames => new List<string>();

        /// <summary>
        /// A failed precondition check is thrown before any cell is written, and a row with no used
        /// cells is left as is.
        /// </summary>
        public void Apply(StandardWorksheet standardWorksheet, int row, bool assumeQPeriodInQhfyAreBlank = true)
        {
            var preConditionCheck = CheckPreConditions(standardWorksheet.LanvoraWorkbook);
            if (preConditionCheck.Success)
            {
                var cells = standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow;
                var workingRangeColumns = GetWorkingRangeColumns(standardWorksheet);
                if (cells != null)
                {
                    foreach (var column in workingRangeColumns)
                    {
                        // With the default flag, quarter columns in a QHFY layout are left
                        // untouched. Passing false writes every working-range column.
                        if (!assumeQPeriodInQhfyAreBlank || standardWorksheet.ColumnManager.PeriodLayout != QuavaNix.ColumnManagement.Constants.PeriodLayout.QHFY || !standardWorksheet.ColumnManager.GetPeriodByColumnNumber(column).IsQuarter)
                            cells.ChangeColumns(column).Formula = GetCellFormula(standardWorksheet.LanvoraWorkbook, column);
                    }
                }
            }
            else
                throw preConditionCheck.Exception;
        }

        /// <summary>
        /// Unlike Apply, no column is skipped here, so quarter columns in a QHFY layout are
        /// compared too. The returned list holds every cell whose formula text differs.
        /// </summary>
        public (bool Success, List<IRange> CorrectnessCheck) CheckFormulasAreCorrect(StandardWorksheet standardWorksheet, int row)
        {
            var cells = standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow;
            List<IRange> validationIssue = new List<IRange>();
            if (cells != null)
            {
                validationIssue.AddRange(GetWorkingRangeColumns(standardWorksheet).Select(col => cells.ChangeColumns(col))
                    .Where(cell => cell.Formula.ToString() != GetCellFormula(standardWorksheet.LanvoraWorkbook,cell.Column)));
            }

            return (!validationIssue.Any(), validationIssue);
        }

        /// <summary>
        /// Every missing name is collected into one message instead of failing on the first. A name
        /// counts as missing when GetRangeByName returns null.
        /// </summary>
        public virtual (bool Success, WorkingRangeFormulaPreConditionException Exception) CheckPreConditions(LanvoraWorkbook lanvoraWorkbook)
        {
            var missingNames = RequiredNames.Where(n => lanvoraWorkbook.Workbook.GetRangeByName(n) == null).ToList();
            if (missingNames.Any()) return
                (false, new WorkingRangeFormulaPreConditionException($"The following names are required but do not exist: {string.Join(", ",missingNames)}"));
            return (true, null);
        }

        private string GetCellFormula(LanvoraWorkbook lanvoraWorkbook, int column)
        {
            // The period comes from the workbook's Model cast to StandardWorksheet, not from the
            // worksheet passed to Apply.
            var period = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.GetPeriodByColumnNumber(column);
            // Columns up to and including the MRQ column are historical. With MrqColumnNumber 10,
            // column 10 uses a historical formula and column 11 a forecast one.
            var historical = column <= lanvoraWorkbook.Meta.MrqColumnNumber;
            if (historical)
            {
                if (period.IsAnnual)
                {
                    if (period.HasSubPeriods)
                    {
                        return HistoricalFyWithSubPeriodsFormula(lanvoraWorkbook, column);
                    }
                    else
                    {
                        return HistoricalFyWithoutSubPeriodsFormula(lanvoraWorkbook, column);
                    }
                }
                else
                {
                    return HistoricalSubPeriodsFormula(lanvoraWorkbook, column);
                }
            }
            else
            { // Forecast
                if (period.IsAnnual)
                {
                    if (period.HasSubPeriods)
                    {
                        return ForecastFyWithSubPeriodsFormula(lanvoraWorkbook, column);
                    }
                    else
                    {
                        return ForecastFyWithoutSubPeriodsFormula(lanvoraWorkbook, column);
                    }
                }
                else
                {
                    return ForecastSubPeriodsFormula(lanvoraWorkbook, column);
                }
            }
        }

        /// <summary>
        /// Column numbers are taken from a single row of the working range, so each working-range
        /// column appears once.
        /// </summary>
        private IEnumerable<int> GetWorkingRangeColumns(StandardWorksheet standardWorksheet) =>
            standardWorksheet.GetEntireWorkingRange(false).ChangeRows(1).GetCells().Select(c => c.Column);

    }
}
