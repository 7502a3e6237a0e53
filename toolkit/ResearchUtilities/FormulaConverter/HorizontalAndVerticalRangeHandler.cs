/*
 * Finds formula cells whose functions take a multi-cell range as their first argument, and
 * classifies each range as horizontal (more than one column) or vertical (more than one row).
 * GetFunctionMatches supplies the candidate function-and-range fragments. IsAppropriateFormulaCell
 * applies the direction test plus the exclusions that RangeFormulaConverter relies on when
 * choosing what to expand.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XlInterface;

namespace ResearchUtilities.FormulaConverter
{
    public static class HorizontalAndVerticalRangeHandler
    {
        /// <summary>
        /// Matches a function name, an opening parenthesis and a two-corner range with optional $
        /// signs, such as SUM($B5:F5. The match stops after the range and leaves out the closing
        /// parenthesis. A new Regex is built on every access.
        /// </summary>
        private static Regex FunctionWithRangeRegex => new Regex("[A-Za-z]+\\([$]?[A-Za-z]+[$]?[0-9]+\\:[$]?[A-Za-z]+[$]?[0-9]+");

        public static List<IRange> GetAllHorizontalFormulaCells(IWorksheet worksheet)
        {
            var horizontalFormulaCells = new List<IRange>();
            var lastDataCell = worksheet.GetLastDataCell();
            var allDataCells = worksheet.GetRange(1, 1, lastDataCell.Row, lastDataCell.Column);
            // Only formula cells between A1 and the last data cell are scanned.
            foreach(var cell in allDataCells.GetEnumerableFormulaCells())
            {
                foreach (Match match in GetFunctionMatches(cell.Formula.ToString()!))
                {
                    if (IsAppropriateFormulaCell(cell, match, RangeFormulaConverter.RangeFormulaDirection.Horizontal))
                    {
                        horizontalFormulaCells.Add(cell);
                        // One qualifying match is enough, and the break keeps the cell from being
                        // added once per match.
                        break;
                    }
                }
            }
            return horizontalFormulaCells;
        }

        public static MatchCollection GetFunctionMatches(string formulaString) => FunctionWithRangeRegex.Matches(formulaString);

        public static bool IsAppropriateFormulaCell(IRange cell, Match match, RangeFormulaConverter.RangeFormulaDirection rangeFormulaDirection)
        {
            if (rangeFormulaDirection == RangeFormulaConverter.RangeFormulaDirection.Horizontal)
            {
                // Cells in column A are never accepted, and neither are fragments whose matched
                // text contains ROUND(.
                return match.Success &&
                       FormulaUsesHorizontalRanges(cell, match.Value) &&
                       !FormulaContainsRoundFunction(match.Value) &&
                       cell.Column > 1;
            }
            else
            {
                return match.Success &&
                       FormulaUsesVerticalRanges(cell, match.Value) &&
                       !FormulaContainsRoundFunction(match.Value) &&
                       cell.Column > 1;
            }
        }

        private static bool FormulaContainsRoundFunction(string match) => match.Contains("ROUND(");

        private static bool FormulaUsesHorizontalRanges(IRange cell, string matchValue)
        {
            // The text after the first parenthesis is the range address. For example, SUM($B5:$F5
            // gives $B5:$F5, which spans five columns and so counts as horizontal.
            var rangeAddress = matchValue.Split('(')[1];
            var rangeUsed = cell.Worksheet.GetRange(rangeAddress);
            if (rangeUsed is not null && rangeUsed.ColumnsCount > 1)
            {
                return true;
            }
            return false;
        }

        private static bool FormulaUsesVerticalRanges(IRange cell, string matchValue)
        {
            var rangeAddress = matchValue.Split('(')[1];
            var rangeUsed = cell.Worksheet.GetRange(rangeAddress);
            // A range spanning several rows and several columns passes both the vertical test and
            // the horizontal test.
            if (rangeUsed is not null && rangeUsed.RowsCount > 1)
            {
                return true;
            }
            return false;
        }
    }
}
