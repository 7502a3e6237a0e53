/*
 * Strips SINGLE( ... ) wrappers from non-array formulas and keeps the wrapped argument, working on
 * the result-workbook copies of worksheets the user added to the custom workbook. Remove walks
 * those worksheets, RemoveSingleFunctionFromWorksheet scans each cell of the used area, and the
 * static RemoveSingleFunctionFromFormula rewrites one formula string, recursing while SINGLE(
 * remains.
 */
using System;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;

namespace Updater.Utilities
{
    public class SingleFunctionRemover
    {
        private static int RegexOffsetLength { get; } 
        private static System.Text.RegularExpressions.Regex SingleRegex { get; } 

        private ResultUpdaterWorkbook ResultWorkbook { get; }
        private MainExtrapolator Main { get; }

        static SingleFunctionRemover()
        {
            // Uses the same pattern that FormulaIdentifierUtilities tests with, so detection and
            // removal agree. The offset is the length of the pattern's text.
            SingleRegex = FormulaIdentifierUtilities.SingleRegex;
            RegexOffsetLength = SingleRegex.ToString().Length;
        }

        public SingleFunctionRemover(MainExtrapolator main)
        {
            Main = main;
            ResultWorkbook = Main.ResultWorkbook;
        }

        public static string RemoveSingleFunctionFromFormula(string formula)
        {
            if (FormulaIdentifierUtilities.HasSingleFunction(formula))
            {
                var numParen = new System.Collections.Generic.Stack<char>();
                // The stack starts with the opening parenthesis of SINGLE( already pushed. Each
                // later '(' pushes and each ')' pops, so an empty stack marks the parenthesis that
                // closes this call.
                numParen.Push('(');

                for (int i = SingleRegex.Match(formula).Index + RegexOffsetLength; i < formula.Length; i++)
                {
                    if (formula[i].Equals('('))
                    {
                        numParen.Push(formula[i]);
                    }
                    else if (formula[i].Equals(')'))
                    {
                        numParen.Pop();
                    }

                    if (numParen.Count == 0)
                    {
                        // Example: in '=SINGLE(A1)+1' the closing parenthesis at index 10 is
                        // removed, giving '=SINGLE(A1+1'. The Replace below then drops the first
                        // 'SINGLE(' to leave '=A1+1'. If the stack never empties, only the
                        // 'SINGLE(' text is removed.
                        formula = formula.Remove(i, 1);
                        break;
                    }
                }
                formula = SingleRegex.Replace(formula, string.Empty, 1);

                // This is to take care of nested SINGLE functions. We call the function again.
                if (SingleRegex.IsMatch(formula))
                {
                    return RemoveSingleFunctionFromFormula(formula);
                }
            }

            return formula;
        }

        /// <summary>
        /// This method removes SINGLE functions from the result worksheets that correspond to the worksheets added to the custom workbook.
        /// This is necessary since Excel cannot handle this formula and otherwise produces error messages
        /// The underlying data does not change as SINGLE only picks up the first entry within an array
        /// </summary>
        public void Remove()
        {
            foreach (AddedWorksheet worksheet in Main.CustomChanges.CustomWorksheets)
            {
                RemoveSingleFunctionFromWorksheet(ResultWorkbook.Workbook.GetWorksheet(worksheet.Worksheet.Name));
            }
        }

        private void RemoveSingleFunctionFromWorksheet(IWorksheet worksheet)
        {
            // A custom worksheet with no same-named result worksheet yields null here and is
            // skipped.
            if (!(worksheet is null))
            {
                var lastCell = worksheet.GetLastDataCell();
                var allCells = worksheet.GetRange(
                    1,
                    1,
                    lastCell.Row,
                    lastCell.Column)
                                        .GetCells();

                foreach (var cell in allCells)
                {
                    // Array formulas, detected by the cell flag or by surrounding braces, are
                    // never rewritten.
                    if (cell.HasFormula && !FormulaIdentifierUtilities.IsArrayFormula(cell))
                    {
                        string initialFormula = cell.Formula?.ToString();
                        string formulaAfterRemoval = RemoveSingleFunctionFromFormula(initialFormula);

                        // The formula is written back only when its text changed, so untouched
                        // cells are not reassigned.
                        if (initialFormula != formulaAfterRemoval)
                        {
                            cell.Formula = formulaAfterRemoval;
                        }
                    }
                }
            }
        }
    }
}
