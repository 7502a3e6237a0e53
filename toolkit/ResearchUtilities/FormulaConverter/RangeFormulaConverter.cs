/*
 * Rewrites range arguments inside worksheet formulas into explicit lists of single cells, handling
 * horizontal or vertical ranges according to the direction given to the constructor. Each
 * candidate fragment comes from HorizontalAndVerticalRangeHandler and is widened to its closing
 * parenthesis, then expanded; SUMPRODUCT becomes a SUM of per-cell products. The cell is
 * recalculated before and after each rewrite, and the change is kept only if the two values agree.
 * On a mismatch the cell gets back the formula it started with and a FormulaConversionException is
 * thrown, which stops processing of the remaining cells.
 */
using QuavaNix;
using QuavaNix.Construct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using XlInterface;

namespace ResearchUtilities.FormulaConverter
{
    public class RangeFormulaConverter
    {
        private LanvoraWorkbook lanvoraWorkbook;
        private RangeFormulaDirection rangeFormulaDirection;

        public RangeFormulaConverter(LanvoraWorkbook lanvoraWorkbook, RangeFormulaDirection rangeFormulaDirection)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.rangeFormulaDirection = rangeFormulaDirection;
        }

        public enum RangeFormulaDirection { Horizontal, Vertical };

        /// <summary>
        /// Model is converted before SummaryPage, so an exception during the Model pass means
        /// SummaryPage is not processed.
        /// </summary>
        public void ConvertStandardWorksheetFormulas()
        {
            WorksheetFormulaConverter(this.lanvoraWorkbook.Model);
            WorksheetFormulaConverter(this.lanvoraWorkbook.SummaryPage);
        }

        public void WorksheetFormulaConverter(StandardWorksheet standardWorksheet)
        {
            // Skipped unless the wrapper reports that the sheet exists and the workbook also has a
            // sheet of that name.
            if (standardWorksheet.Exists() && lanvoraWorkbook.Workbook.CheckWorksheetExists(standardWorksheet.Name))
            {
                var lastDataCell = standardWorksheet.Worksheet.GetLastDataCell();
                var allDataCells = standardWorksheet.Worksheet.GetRange(1, 1, lastDataCell.Row, lastDataCell.Column);
                foreach (var cell in allDataCells.GetEnumerableFormulaCells())
                {
                    TryConvertFormulaString(cell, this.rangeFormulaDirection);
                }
            }
        }

        public void RowFormulaConverter(StandardWorksheet standardWorksheet, List<IRange> rows)
        {
            if (standardWorksheet.Exists() && lanvoraWorkbook.Workbook.CheckWorksheetExists(standardWorksheet.Name))
            {
                foreach (var row in rows)
                {
                    // Each listed range stands for its whole used row, and only the formula cells
                    // in that row are touched.
                    foreach (var cell in row.EntireUsedRow.GetEnumerableFormulaCells())
                    {
                        TryConvertFormulaString(cell, this.rangeFormulaDirection);
                    }
                }

            }
        }

        /// <summary>
        /// Adds one to the row number of every token made of uppercase letters followed by digits,
        /// so A5+B10 becomes A6+B11. A row number preceded by $ is not matched, so A$5 stays as it
        /// is, while $A5 becomes $A6.
        /// </summary>
        public static string ChangeFormulaToReferenceNextRow(string formula)
        {
            var pattern = "(?<columnref>[A-Z]+)(?<numberreference>[0-9]+)";
            var r = new Regex(pattern);
            return r.Replace(formula, ReplaceWithIncrementedNumber);
        }

        private static string ReplaceWithIncrementedNumber(Match match)
        {
            var rowNum = int.Parse(match.Groups["numberreference"].Value);
            return $"{match.Groups["columnref"].Value}{rowNum + 1}";
        }

        private static void TryConvertFormulaString(IRange cell, RangeFormulaDirection rangeFormulaDirection)
        {
            var originalFormula = cell.Formula.ToString()!;
            var newFormula = originalFormula;
            var matches = HorizontalAndVerticalRangeHandler.GetFunctionMatches(originalFormula);

            foreach (Match match in matches)
            {
                if (HorizontalAndVerticalRangeHandler.IsAppropriateFormulaCell(cell, match, rangeFormulaDirection) &&
                    newFormula.Contains(match.Value))
                {
                    var startOfMatchIndex = newFormula.IndexOf(match.Value);
                    // The fragment ends at the range, so the next ')' after it closes the
                    // function; for example, SUM(B5:F5)*2 yields SUM(B5:F5).
                    var endOfMatchIndex = newFormula.IndexOf(')', startOfMatchIndex + match.Length);

                    var formulaMatch = newFormula.Substring(startOfMatchIndex, endOfMatchIndex - startOfMatchIndex + 1);
                    var convertedFunctionString = ConvertFunctionString(formulaMatch, cell);
                    newFormula = newFormula.Replace(formulaMatch, convertedFunctionString);
                    // The baseline value comes from whatever formula the cell holds now, which
                    // after earlier matches is the partly converted formula.
                    cell.Calculate();
                    var originalCellValueString = cell.Value.ToString();
                    cell.Formula = newFormula;
                    cell.Calculate();
                    var newCellValueString = cell.Value.ToString();

                    // On a mismatch the cell returns to the formula it had before any match was
                    // processed, not just to the formula before this one.
                    if (!ValuesMatch(originalCellValueString!, newCellValueString!))
                    {
                        cell.Formula = originalFormula;
                        cell.Calculate();
                        throw new FormulaConversionException(
                            $"Result of converted formula does not equal result of original formula " +
                            $"for cell {cell.Worksheet.Name}!{cell.GetAddress()}. " +
                            $"The cell was returned to its original formula.{ System.Environment.NewLine }" +
                            $"Original: {originalCellValueString}={originalFormula}{ System.Environment.NewLine }" +
                            $"Converted: {newCellValueString}={newFormula}");
                    }
                }
            }
        }

        private static bool ValuesMatch(string originalValue, string newValue)
        {
            // Numbers are compared after rounding to six decimals, so 0.1234564 and 0.1234561 both
            // become 0.123456 and match. Values that do not parse as numbers on both sides need
            // exact string equality.
            if (double.TryParse(originalValue, out var originalValueDouble) && double.TryParse(newValue, out var newValueDouble))
            {
                return Math.Round(originalValueDouble, 6).Equals(Math.Round(newValueDouble, 6));
            }
            else
            {
                return originalValue.Equals(newValue);
            }
        }

        private static string ConvertFunctionString(string function, IRange cell)
        {
            var convertedFunctionString = function;

            // An exception here happens before the cell is written for this fragment, so
            // conversions of earlier fragments in the same formula stay in the cell.
            if (function.StartsWith("ROUND("))
            {
                throw new FormulaConversionException(
                    $"Unable to convert formula { cell.Formula.ToString() } " +
                    $"for cell {cell.Worksheet.Name}!{cell.GetAddress()}.");
            }
            else if (function.StartsWith("SUMPRODUCT("))
            {
                convertedFunctionString = ConvertSumproductFunction(function, cell);
            }
            else
            {
                convertedFunctionString = ConvertNonSumproductFunction(function, cell);
            }

            return convertedFunctionString;
        }

        private static string ConvertNonSumproductFunction(string function, IRange cell)
        {
            var convertedFunctionString = function;
            // Each address found is replaced by its cells in GetCells order, joined by commas,
            // keeping the row and column $ flags of the original reference. A three-cell range
            // therefore becomes three addresses.
            foreach (var match in AddressParser.GetCellAndRangeAddresses(function))
            {
                var rangeUsed = cell.Worksheet.GetRange(match.Value);
                var newRangeMatch = new StringBuilder();

                foreach (IRange c in rangeUsed.GetCells())
                {
                    var IsAbsoluteRow = AddressParser.IsRowAbsolute(match.Value);
                    var IsAbsoluteColumn = AddressParser.IsColumnAbsolute(match.Value);
                    var convertedCellAddress = c.GetAddress(IsAbsoluteRow, IsAbsoluteColumn, false, false);

                    if (newRangeMatch.Length == 0)
                    {
                        newRangeMatch.Append(convertedCellAddress);
                    }
                    else
                    {
                        newRangeMatch.Append("," + convertedCellAddress);
                    }
                }
                // Replace hits every identical occurrence in the function text, so a range
                // repeated among the arguments is expanded everywhere at once.
                convertedFunctionString = convertedFunctionString.Replace(match.Value, newRangeMatch.ToString());
            }
            return convertedFunctionString;
        }

        private static string ConvertSumproductFunction(string function, IRange cell)
        {
            var convertedFunction = new StringBuilder();
            var rangeAddresses = AddressParser.GetCellAndRangeAddresses(function).Select(match => match.Value).ToList();
            var ranges = rangeAddresses.Select(address => cell.Worksheet.GetRange(address)).ToList();
            // The first range sets the required size, and every other range must hold the same
            // number of cells.
            var numberOfCellsInEachRange = ranges[0].CountCells;

            if (!ranges.TrueForAll(range => range.CountCells == numberOfCellsInEachRange))
            {
                throw new FormulaConversionException($"SUMPRODUCT function in cell {cell.Worksheet.Name}!{cell.GetAddress()} " +
                                                     $"had arrays with unequal numbers of cells. {System.Environment.NewLine}" +
                                                     $"The cell's formula was not converted.");
            }

            convertedFunction.Append("SUM(");

            // Builds one product per cell position across all the ranges. For two three-cell
            // ranges the result has the form SUM(a1*b1,a2*b2,a3*b3), where a and b are the ranges'
            // cells in GetCells order.
            for (int cellIndex = 0; cellIndex < numberOfCellsInEachRange; cellIndex++)
            {
                for (int i = 0; i < ranges.Count; i++)
                {
                    var singleCellAddress = ranges[i].GetCells().ToList()[cellIndex];
                    var address = singleCellAddress.GetAddress(AddressParser.IsRowAbsolute(rangeAddresses[i]), AddressParser.IsColumnAbsolute(rangeAddresses[i]), false, false);
                    convertedFunction.Append(address);
                    if (i < ranges.Count - 1)
                    {
                        convertedFunction.Append('*');
                    }
                }

                if (cellIndex < numberOfCellsInEachRange - 1)
                {
                    // Commas separate the products, and the last product closes the SUM.
                    convertedFunction.Append(',');
                }
                else
                {
                    convertedFunction.Append(')');
                }
            }
            return convertedFunction.ToString();
        }
    }
}
