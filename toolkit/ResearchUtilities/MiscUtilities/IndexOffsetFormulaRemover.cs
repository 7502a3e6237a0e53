/*
 * Rewrites INDEX(name, 0 or 1, COLUMN() plus or minus n) formulas into direct cell references: the
 * named range is moved to the formula cell's own column shifted by n.
 * ReplaceIndexOffsetWithDirectCellReference finds every match in a cell's formula, converts each
 * through GetDirectCellReferenceFromIndexOffset and writes the new formula back only if all
 * succeed, while GetCellsWithIndexOffsetFormulas picks candidate cells from a worksheet.
 */
using ResearchUtilities.Operations.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public static class IndexOffsetFormulaRemover
    {
        /// <summary>
        /// Spaces are allowed around each part, and the name may hold letters, underscores and dots
        /// but no digits, e.g. INDEX(MO_Sales, 1, COLUMN()-1).
        /// </summary>
        public static readonly Regex IndexOffsetRegex = new Regex(@"INDEX\( *[A-Z_.]+, *[01 ]*, *COLUMN\(\) *[+-] *\d+\)", RegexOptions.IgnoreCase);
        public static bool ContainsIndexOffsetFormula(IRange cell)
        {
            if (!cell.HasFormula)
            {
                return false;
            }
            return IndexOffsetRegex.IsMatch(cell.Formula.ToString());
        }

        public static IEnumerable<IRange> GetCellsWithIndexOffsetFormulas(IWorksheet worksheet)
        {
            return worksheet.UsedRange.GetEnumerableFormulaCells().Where(c => ContainsIndexOffsetFormula(c));
        }

        public static OpResult ReplaceIndexOffsetWithDirectCellReference(IRange formulaCell)
        {
            if (!formulaCell.HasFormula)
            {
                return new OpResult(new Error("INDEX-Offset Conversion Error", $"The cell {formulaCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: false)} does not contain a formula with an INDEX-offset."));
            }

            var formula = formulaCell.Formula.ToString();
            var matches = IndexOffsetRegex.Matches(formula);
            if (matches.Count == 0)
            {
                return new OpResult(new Error("INDEX-Offset Conversion Error", $"The cell {formulaCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: false)} does not contain a formula with an INDEX-offset."));
            }

            // Each replacement covers every occurrence of that match text; the first failure
            // returns an error with the cell untouched.
            foreach (var match in matches)
            {
                var referencedCellAddress = GetDirectCellReferenceFromIndexOffset(match.ToString(), formulaCell);
                if (referencedCellAddress == null)
                {
                    return new OpResult(new Error("INDEX-Offset Conversion Error", $"Could not convert the INDEX-offset formula {match} into a direct cell reference " +
                        $"in cell {formulaCell.GetAddress(rowAbsolute: true, columnAbsolute: true, includeSheet: false, includeWorkbook: true)}."));
                }
                formula = formula.Replace(match.ToString(), referencedCellAddress);
            }
            formulaCell.Formula = formula;
            return new OpResult(true);
        }

        private static string GetDirectCellReferenceFromIndexOffset(string indexOffsetFormula, IRange cellWithIndexOffsetFormula)
        {
            // For "INDEX(MO_Sales, 1, COLUMN()-1)" the comma split gives "INDEX(MO_Sales", " 1"
            // and " COLUMN()-1)", so the name is "MO_Sales".
            var split = indexOffsetFormula.Split(',');
            var rangeStringName = split[0].Split('(')[1].Trim();

            int offsetValue;
            // Removing "COLUMN()", ")" and spaces leaves "-1", which parses with its sign.
            if (int.TryParse(split[2].ToUpper().Replace("COLUMN()", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty), out int parsedValue))
            {
                offsetValue = parsedValue;
            }
            else
            {
                return null;
            }
            // E.g. a formula cell in column 5 with -1 gives column 4; a column below 1 makes the
            // conversion fail.
            var referencedCellColumn = cellWithIndexOffsetFormula.Column + offsetValue;
            if (referencedCellColumn < 1)
            {
                return null;
            }
            var referencedCell = cellWithIndexOffsetFormula.Workbook.GetRangeByName(rangeStringName)?.ChangeColumns(referencedCellColumn);
            if (referencedCell == null)
            {
                return null; // Named range doesn't exist
            }

            // The workbook part is added only when the target sits on another sheet than the
            // formula cell.
            return referencedCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: referencedCell.Worksheet.Name != cellWithIndexOffsetFormula.Worksheet.Name);
        }
    }
}
