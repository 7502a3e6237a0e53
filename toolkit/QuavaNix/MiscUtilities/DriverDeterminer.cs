/*
 * Classifies worksheet cells as drivers, which are forecast-column cells holding a hardcoded value
 * or a formula made only of constants, or as flow-forward cells, which are formatted like drivers
 * and whose formula just copies a cell one or two columns left on the same row. Instance checks
 * rely on the ColumnManager given at construction for forecast columns and period lookup; the
 * formatting and constant-formula checks are static. For an annual column with sub-periods,
 * flow-forward needs two links to hold: the cell to its precedent, and that precedent to its own.
 */
using QuavaNix.ColumnManagement;
using System;
using System.Linq;
using Irony.Parsing;
using XlInterface;
using XLParser;
using GardaNia;

namespace QuavaNix.MiscUtilities
{
    public class DriverDeterminer
    {
        private readonly ColumnManager columnManager;
        private readonly Construct.StandardWorksheet standardWorksheet;

        public DriverDeterminer(ColumnManager columnManager)
        {
            this.columnManager = columnManager;
            standardWorksheet = columnManager.StandardWorksheet;
        }

        public static bool IsFormattedAsDriver(IRange cell)
        {
            // An empty cell is never a driver by format. Otherwise the check needs an exact ARGB
            // match with the assumption-value font colour.
            return cell.Value == null ?
                false :
                cell.FontColor.ToArgb().Equals(ColorLibrary.LanvoraDefaultFont.AssumptionValue.ToArgb());
        }

        public static bool IsFormulaWithOnlyConstants(IRange cell)
        {
            if (cell.HasFormula)
            {
                var formula = cell.Formula.ToString();

                // Plain case-sensitive substring checks run before parsing, so for example
                // "=MO_X*2" or any INDEX call is rejected without a parse.
                if (formula.Contains("INDEX(")) return false;
                if (formula.Contains("MO_") || formula.Contains("MO.")) return false;
                
                var parseResult = XLParserUtilities.ParseFormula(formula);
                // A formula the parser cannot handle comes back as null and counts as not
                // constant-only.
                if (parseResult == null) return false;

                // Allowable Token Types: Operator, Number Constant, Argument, or Excel Function
                return XLParserUtilities.AllNodesBreadthFirst(parseResult)
                    .Where(n => n.ChildNodes.Count == 0)
                    .All(n => n.IsOperator() || n.Term.Name == "NumberToken" || n.Term.Name == "Argument" || n.Term.Name == "ExcelFunction");
            }

            // Cells without a formula return false here; hardcoded values are picked up by
            // IsHardcode inside IsDriver.
            return false;
        }

        public bool IsDriver(IRange cell)
        {
            // The forecast-column test comes first and short-circuits, so cells in other columns
            // are never inspected for formulas.
            return IsForecastCell(cell) &&
                (IsHardcode(cell) ||
                IsFormulaWithOnlyConstants(cell));
        }

        public bool IsFlowForwardCell(IRange cell)
        {
            if (HasSingleProperPrecedentCell(cell, out IRange precedentCell))
            {
                // An annual column with sub-periods must pass the format check on both links of
                // the chain; any other column needs only the direct link.
                if (IsFyWithSubPeriods(cell))
                {
                    return CellMatchesFlowForwardFormat(cell, precedentCell) &&
                        HasSingleProperPrecedentCell(precedentCell, out IRange firstHalfCell) &&
                        CellMatchesFlowForwardFormat(precedentCell, firstHalfCell);
                }
                else
                {
                    return CellMatchesFlowForwardFormat(cell, precedentCell);
                }
            }

            return false;
        }

        private bool IsForecastCell(IRange cell)
        {
            return standardWorksheet.IsForecastColumn(cell.Column);
        }

        private static bool IsHardcode(IRange cell)
        {
            // A value with no formula counts as hardcoded. An empty cell fails because its Value
            // is null.
            return cell.Value != null &&
                cell.Formula == null;
        }

        private bool HasSingleProperPrecedentCell(IRange cell, out IRange precedentCell)
        {
            // Any "!" in the formula, meaning any sheet-qualified reference, disqualifies the
            // cell, and exactly one direct precedent is required.
            if (cell.HasFormula &&
                !cell.Formula.ToString().Contains("!") &&
                cell.DirectPrecedentsByString.Any() &&
                cell.DirectPrecedentsByString.Count() == 1)
            {
                precedentCell = cell.DirectPrecedentsByString.First();
                return true;
            }
            else
            {
                precedentCell = null;
                return false;
            }
        }

        private bool CellMatchesFlowForwardFormat(IRange cell, IRange precedentCell)
        {
            // The precedent must sit on the same row and one or two columns to the left, and the
            // cell itself must have driver formatting.
            if (IsFormattedAsDriver(cell) &&
                precedentCell.Row == cell.Row)
            {
                if (precedentCell.Column == cell.Column - 1 ||
                    precedentCell.Column == cell.Column - 2)
                {
                    // Example: "=+$D$10" simplifies to "D10" and matches a precedent whose address
                    // renders as "D10", while "=D10*1.05" becomes "D10*1.05" and fails.
                    return GetSimplifiedCellFormula(cell.Formula.ToString()) ==
                        precedentCell.GetAddress(false, false, false, false);
                }
            }

            return false;
        }

        private bool IsFyWithSubPeriods(IRange cell)
        {
            // The period found for the cell's column decides whether the two-link rule in
            // IsFlowForwardCell applies.
            var datePeriod = columnManager.GetPeriodByColumnNumber(cell.Column);

            return datePeriod.IsAnnual && datePeriod.HasSubPeriods;
        }

        private string GetSimplifiedCellFormula(string cellFormula)
        {
            // Removes every "=", "+" and "$" anywhere in the text, not only leading ones, so
            // "=D10+E10" becomes "D10E10".
            cellFormula = cellFormula.Replace("=", string.Empty);
            cellFormula = cellFormula.Replace("+", string.Empty);
            cellFormula = cellFormula.Replace("$", string.Empty);

            return cellFormula;
        }
    }
}
