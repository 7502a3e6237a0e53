using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.WorkingRangeFormulas.Exceptions;
using XlInterface;

namespace ResearchUtilities.WorkingRangeFormulas
{
    /// <summary>
    /// Apply standard formulas to the working range of an excel formula
    /// </summary>
    public abstract class WorkingRangeFormula
    {
        /// <summary>
        /// Default formula string to apply if Period has not flag-based replacements
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> BaseFormula => (w, c) => string.Empty;

        /// <summary>
        /// Formula used by historical periods that don't require specific replacements
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFormula => this.BaseFormula;

        /// <summary>
        /// Forumula used by historical periods that have sub-periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFyWithSubPeriodsFormula => this.HistoricalFormula;

        /// <summary>
        /// Formula used by historical periods that don't have sub-periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> HistoricalFyWithoutSubPeriodsFormula => this.HistoricalFormula;

        /// <summary>
        /// Formula used by historical sub-periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> HistoricalSubPeriodsFormula => this.HistoricalFormula;

        /// <summary>
        /// Default formula string to apply to forecast periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastFormula => this.BaseFormula;

        /// <summary>
        /// Formula used by forecast periods unless overridden by a more specific formula
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastAssumptionFormula => this.ForecastFormula;

        /// <summary>
        /// Formula used by forecast fiscal years that don't have sub-periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastFyWithoutSubPeriodsFormula => this.ForecastAssumptionFormula;

        /// <summary>
        /// Formula used by forecast sub periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastSubPeriodsFormula => this.ForecastAssumptionFormula;

        /// <summary>
        /// Formula used by forecast fiscal years that has sub-periods
        /// </summary>
        protected virtual Func<LanvoraWorkbook, int, string> ForecastFyWithSubPeriodsFormula => this.ForecastFormula;

        /// <summary>
        /// Defined names that are required by formulas in that that the names exist
        /// </summary>
        protected virtual List<string> RequiredNames => new List<string>();

        /// <summary>
        /// Apply formula replacements to the working range of the specified row of the excel worksheet
        /// </summary>
        /// <param name="standardWorksheet">Model Worksheet</param>
        /// <param name="row">Row that needs formula replacements</param>
        /// <param name="assumeQPeriodInQhfyAreBlank">Skip quarterly periods when the period layout is QHFY</param>
        /// <exception cref="WorkingRangeFormulaPreConditionException">If one or more pre-condition checks do not pass</exception>
        public void Apply(StandardWorksheet standardWorksheet, int row, bool assumeQPeriodInQhfyAreBlank = true)
        {
            // Preconditions are checked before any cell is written, so a missing name leaves the
            // row unchanged.
            var (passing, exception) = this.CheckPreConditions(standardWorksheet.LanvoraWorkbook);

            if (!passing)
            {
                throw exception;
            }

            var cell = standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow;
            var columns = this.GetWorkingRangeColumns(standardWorksheet);

            // A null used row ends the method without writing anything.
            if (cell is null)
            {
                return;
            }

            foreach (var col in columns)
            {
                // By default, quarter columns in a QHFY layout keep their current content. Passing
                // false writes them too.
                if (assumeQPeriodInQhfyAreBlank && standardWorksheet.ColumnManager.PeriodLayout == Constants.PeriodLayout.QHFY && standardWorksheet.ColumnManager.GetPeriodByColumnNumber(col).IsQuarter)
                {
                    continue;   
                }
                
                cell.ChangeColumns(col).Formula = GetCellFormula(standardWorksheet.LanvoraWorkbook, col);
            }
        }
        
        /// <summary>
        /// Check whether formulas meet our standards
        /// </summary>
        /// <param name="standardWorksheet">Model Worksheet</param>
        /// <param name="row">Row to perform the formula check</param>
        public (bool NoErrors, List<IRange> ErrorCells) CheckFormulasAreCorrect(StandardWorksheet standardWorksheet, int row)
        {
            var rangedRow = standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow;
            var errorCells = new List<IRange>();

            if (rangedRow != null)
            {
                // Formulas are compared as literal text, so any textual difference counts as an
                // error. Unlike Apply, QHFY quarter columns are compared as well.
                errorCells.AddRange(
                    GetWorkingRangeColumns(standardWorksheet)
                        .Select(col => rangedRow.ChangeColumns(col))
                        .Where(cell => 
                            cell.Formula.ToString() != this.GetCellFormula(standardWorksheet.LanvoraWorkbook, cell.Column))
                );
            }

            return (!errorCells.Any(), errorCells);
        }

        /// <summary>
        /// Check that dependencies of the formula are met
        /// </summary>
        /// <param name="lanvoraWorkbook">Lanvora Workbook</param>
        public virtual (bool IsValid, WorkingRangeFormulaPreConditionException InvalidPreConditionException) CheckPreConditions(LanvoraWorkbook lanvoraWorkbook)
        {
            // All missing names are collected into a single exception message.
            var missingNames = this.RequiredNames.Where(n => lanvoraWorkbook.Workbook.GetRangeByName(n) is null).ToList();
            
            return missingNames.Any() 
                ? (false, new WorkingRangeFormulaPreConditionException($"The following names are required but do not exist: {string.Join(", ", missingNames)}"))
                : (true, null);
        }
        
        private string GetCellFormula(LanvoraWorkbook lanvoraWorkbook, int column)
        {
            var period = lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(column);

            // Columns up to and including MrqColumnNumber are historical. Example: with MRQ at
            // column 10, column 10 is historical and column 11 is forecast.
            if (column <= lanvoraWorkbook.Meta.MrqColumnNumber)
            {
                // Non-annual periods always take the sub-period formula, whatever HasSubPeriods
                // reports.
                return (period.IsAnnual, period.HasSubPeriods) switch
                {
                    (true, true) => this.HistoricalFyWithSubPeriodsFormula(lanvoraWorkbook, column),
                    (true, false) => this.HistoricalFyWithoutSubPeriodsFormula(lanvoraWorkbook, column),
                    (false, _) => this.HistoricalSubPeriodsFormula(lanvoraWorkbook, column)
                };
            }
            else
            {
                // Overriding ForecastAssumptionFormula affects forecast sub-periods and fiscal
                // years without sub-periods. Fiscal years with sub-periods fall back to
                // ForecastFormula instead.
                return (period.IsAnnual, period.HasSubPeriods) switch
                {
                    (true, true) => this.ForecastFyWithSubPeriodsFormula(lanvoraWorkbook, column),
                    (true, false) => this.ForecastFyWithoutSubPeriodsFormula(lanvoraWorkbook, column),
                    (false, _) => this.ForecastSubPeriodsFormula(lanvoraWorkbook, column)
                };
            }
        }

        private IEnumerable<int> GetWorkingRangeColumns(StandardWorksheet standardWorksheet)
        {
            // Column numbers are taken from the first row of the working range.
            return standardWorksheet.GetEntireWorkingRange(false).ChangeRows(1).GetCells().Select(c => c.Column);
        }
    }
}
