/*
 * Supplies column formulas for the depreciation row named MO_DAF_D. Each property returns a
 * function that takes the workbook and a column number and returns formula text; null means no
 * formula. Forecast columns without sub-periods compute the negative of the beginning PPE times
 * the depreciation percentage in the same column. Sub-period columns add a days-in-period
 * normalizer, and fiscal-year columns with sub-periods sum their sub-periods conditionally. The
 * named ranges listed in RequiredNames are the ones the forecast formulas look up.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.WorkingRangeFormulas.Constructs;
using ModelModification;
using ModelModification.WorkingRangeFormulas;

namespace ResearchUtilities.WorkingRangeFormulas.StandardRowDefinitions.DaForecastingRows {
    public class MoDafDRow : WorkingRangeFormula {
        protected override Func<LanvoraWorkbook, int, string> HistoricalFormula {
            get {
                return (w, c) => {
                           // Historical columns get a same-column reference to MO_RIS_DA only when
                           // MO_RIS_DAintangibles exists and the column is past the first working
                           // column. For example, with 5 as the first working column, column 5
                           // returns null and column 6 gets the reference.
                           if (w.NamesManager.NamedRangeExists("MO_RIS_DAintangibles") &&
                               c > w.Model.FirstWorkingColumnNumber)
                               return TemplateModificationTools.SameColumnReferenceFormulaCreator("MO_RIS_DA", false)
                                                               .Invoke(w, c);
                           return null;
                       };
            }
        }

        protected override Func<LanvoraWorkbook, int, string> ForecastSubPeriodsFormula {
            get {
                return (w, c) => {
                           // The normalizer text is built for column c and concatenated directly
                           // after the product, so the same product is scaled per sub-period.
                           string normalizer =
                               new TemplateModificationTools(w).GetDaysInPeriodDividedByDaysInYearNormalizer(c);

                           //NOTE: This row is fed by a comparison to the historical time series below--Some of the
                           //values in the row below exceed what is available to be depreciated from the ppe
                           //placeholder--so we need to use this formula.

                           return GetMultiplicationFormula(w, c) + normalizer;
                       };
            }
        }

        protected override Func<LanvoraWorkbook, int, string> ForecastFyWithoutSubPeriodsFormula {
            get {
                return (w, c) => { return GetMultiplicationFormula(w, c); };
            }
        }

        protected override Func<LanvoraWorkbook, int, string> ForecastFyWithSubPeriodsFormula {
            get {
                return (w, c) => {
                           // Locates this row through the rowName field, moves to column c, and
                           // asks for a conditional sum of that row's sub-period cells.
                           XlInterface.IRange currentRowCell = w.Workbook.GetRangeByName(rowName).ChangeColumns(c);
                           return new TemplateModificationTools(w).GetConditionalSumOfSubPeriodFormula(currentRowCell);
                       };
            }
        }

        protected override List<string> RequiredNames {
            get {
                // MO_RIS_DAintangibles is left out because the historical formula checks for it
                // itself before using it.
                return new List<string> {
                    "MO_DAF_PPE_BoP",
                    "MO_DAF_D_Percentage",
                    "MO_DAF_D"
                };
            }
        }

        /// <summary>
        /// Builds "=-" followed by the beginning-PPE cell address, "*" and the percentage cell
        /// address, both moved to column c on their own rows. With the PPE row at 10 and the
        /// percentage row at 12 in column D, the result has the form =-(D10 address)*(D12 address),
        /// written in the style the four false arguments to GetAddress select.
        /// </summary>
        private string GetMultiplicationFormula(LanvoraWorkbook w, int c) {
            XlInterface.IRange beginningPpeCell =
                w.Workbook.GetRangeByName("MO_DAF_PPE_BoP");

            XlInterface.IRange depPercentageCell =
                w.Workbook.GetRangeByName("MO_DAF_D_Percentage");

            return "=-" + beginningPpeCell.ChangeColumns(c).GetAddress(false, false, false, false) +
                   "*" + depPercentageCell.ChangeColumns(c).GetAddress(false, false, false, false);
        }

        /// <summary>
        /// Used by the fiscal-year-with-sub-periods formula and equal to the last entry in
        /// RequiredNames.
        /// </summary>
        private readonly string rowName = "MO_DAF_D";
    }
}
