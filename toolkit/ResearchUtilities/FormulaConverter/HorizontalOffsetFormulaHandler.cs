/*
 * Rewrites OFFSET(INDEX(name,0|1,COLUMN()),rows,cols,height,width) expressions into explicit
 * comma-separated lists of cell addresses. GetCellsWithHorizontalOffsetFormula finds the cells
 * that hold such an expression. ReplaceOffsetFormulaWithCellAddresses parses each occurrence and
 * resolves its block on the Model worksheet, writing the rewritten formula back only if every
 * occurrence resolved.
 */
using QuavaNix;
using ResearchUtilities.Operations.Constructs;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace ResearchUtilities.FormulaConverter
{
    public static class HorizontalOffsetFormulaHandler
    {
        /// <summary>
        /// The INDEX row argument must be 0 or 1, and the four OFFSET numbers may be negative. The
        /// pattern allows no spaces.
        /// </summary>
        public static readonly Regex HorizontalOffsetFormulaRegex = new Regex("OFFSET\\(INDEX\\([A-Za-z0-9_]+,[01],COLUMN\\(\\)\\),-?\\d+,-?\\d+,-?\\d+,-?\\d+\\)");

        public static System.Collections.Generic.IEnumerable<IRange> GetCellsWithHorizontalOffsetFormula(IRange range)
        {
            return range.GetEnumerableFormulaCells().Where( cell => HorizontalOffsetFormulaRegex.IsMatch(cell.Formula.ToString()!));
        }

        private static string GetIndividualCellAddresses(LanvoraWorkbook lanvoraWorkbook, int rowOffset, int colOffset, int rangeHeight, int rangeWidth, int baseRow, int baseCol)
        {
            // The block starts at (baseRow+rowOffset, baseCol+colOffset) and spans rangeHeight
            // rows by rangeWidth columns. It is always read from the Model worksheet, whatever
            // sheet the formula sits on.
            var cellAddresses = lanvoraWorkbook.Model.Worksheet.GetRange(baseRow + rowOffset, baseCol + colOffset, baseRow + rowOffset + rangeHeight - 1, baseCol + colOffset + rangeWidth - 1).GetCells().Select(c => c.GetAddress());
            return string.Join(",", cellAddresses);
        }

        public static OpResult ReplaceOffsetFormulaWithCellAddresses(LanvoraWorkbook lanvoraWorkbook, IRange cell)
        {
            var newFormula = cell.Formula.ToString()!;
            foreach (Match match in HorizontalOffsetFormulaRegex.Matches(cell.Formula.ToString()!))
            {
                // Splitting on commas gives, in order: the name with the OFFSET(INDEX( prefix
                // still attached, the INDEX row argument, COLUMN()), and the four numbers, the
                // last of which still carries the closing parenthesis.
                var matchComponents = match.ToString()!.Split(',');
                var namedRangeName = matchComponents[0].Replace("OFFSET(INDEX(", System.String.Empty);
                var namedRange = lanvoraWorkbook.Workbook.GetRangeByName(namedRangeName);
                if (namedRange is not null &&
                    Int32.TryParse(matchComponents[matchComponents.Length - 4], out var rowOffset) &&
                    Int32.TryParse(matchComponents[matchComponents.Length - 3], out var colOffset) &&
                    Int32.TryParse(matchComponents[matchComponents.Length - 2], out var rangeHeight) &&
                    Int32.TryParse(matchComponents[matchComponents.Length - 1].Replace(")", System.String.Empty), out var rangeWidth))
                {
                    // The row comes from the named range and the column from the formula's own
                    // cell, matching COLUMN() in the INDEX call. For example, a name at row 10, a
                    // cell in column 4, offsets 2,-1 and size 1,3 give row 12, columns 3 to 5.
                    var baseRow = namedRange.Row;
                    var baseCol = cell.Column;
                    var replacedMatch = GetIndividualCellAddresses(lanvoraWorkbook, rowOffset, colOffset, rangeHeight, rangeWidth, baseRow, baseCol);
                    // string.Replace swaps every identical occurrence in the formula at once.
                    newFormula = newFormula.Replace(match.Value.ToString(), replacedMatch);
                }
                else
                {
                    // Returning before the final write leaves the cell's formula unchanged, even
                    // when earlier occurrences were already resolved.
                    return new OpResult(false);
                }
            }
            cell.Formula = newFormula;
            return new OpResult(true);
        }
    }
}
