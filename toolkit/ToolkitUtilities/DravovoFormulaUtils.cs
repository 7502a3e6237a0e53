/*
 * Scans the used range of every worksheet for formulas that start with a fixed custom-function
 * prefix and appends one DravovoFormulaParams per match to the caller's list.
 * ExtractDravovoFormulas drives the scan. ExtractDravovoFormulaParams maps the positional
 * arguments onto named fields. GetTranslatedReferences parses the argument text: it keeps quoted
 * literals as text and evaluates unquoted arguments by writing each one into a scratch cell,
 * calculating it, reading the value and clearing the cell, so the worksheet is briefly modified
 * during extraction.
 */
using System.Collections.Generic;
using QuavaNix.Construct;
using ToolkitUtilities.Constructs;
using XlInterface;

namespace ToolkitUtilities
{
    public static class DravovoFormulaUtils
    {
        /// <summary>
        /// The list is appended to and never reset or reassigned, so entries already in it are
        /// kept.
        /// </summary>
        public static void ExtractDravovoFormulas(IWorkbook workbook, ref List<DravovoFormulaParams> dravovoFormulaParamsList)
        {
            const string dravovoFormulaPrefix = "=_xldudf_DRAVOVO_CD";

            foreach (IWorksheet worksheet in workbook.GetWorksheets())
            {
                foreach (IRange cell in worksheet.UsedRange.GetCells())
                {
                    // HasFormula is tested first so Formula is only read on formula cells. The
                    // prefix match is case-sensitive.
                    if (cell.HasFormula && cell.Formula.ToString().StartsWith(dravovoFormulaPrefix))
                    {
                        DravovoFormulaParams functionParametersData = ExtractDravovoFormulaParams(cell);
                        dravovoFormulaParamsList.Add(functionParametersData);
                    }
                }
            }
        }

        private static DravovoFormulaParams ExtractDravovoFormulaParams(IRange cell)
        {
            // The returned array always has five slots. A slot whose argument was not supplied
            // stays null, so with fewer than three arguments the first three names can be null.
            string[] referenceParams = GetTranslatedReferences(cell);
            string coName = referenceParams[0];
            string lineItemName = referenceParams[1];
            string fpName = referenceParams[2];
            string scenarioName = referenceParams.Length > 3 ? referenceParams[3] : "";
            string idType = referenceParams.Length > 4 ? referenceParams[4] : "'";

            return new DravovoFormulaParams(cell, coName, lineItemName, fpName, scenarioName, idType);
        }

        private static string[] GetTranslatedReferences(IRange cell)
        {
            string formula = cell.Formula.ToString();
            // Cuts the formula at the first ")" and then keeps the text after the first "(". For
            // example, =_xldudf_DRAVOVO_CD("A",B2,"C") yields the arguments "A", B2 and "C". A
            // formula with no ")" makes IndexOf return -1, and Remove then throws
            // ArgumentOutOfRangeException. Split(',') splits on every comma, including commas
            // inside quotes.
            string parameterString = formula.Remove(formula.IndexOf(")"));
            string[] formulaParameters = parameterString.Substring(parameterString.IndexOf("(") + 1).Split(',');
            string[] referenceParams = new string[5];

            // Only the first five arguments are read; any further arguments are ignored.
            for (int i = 0; i < formulaParameters.Length && i < referenceParams.Length; i++)
            {
                string parameter = formulaParameters[i];
                if (parameter.Contains("\""))
                {
                    // Trims whitespace first and then the quotes, so  "Rev"  becomes Rev.
                    referenceParams[i] = formulaParameters[i].Trim().Trim('"');
                }
                else
                {
                    // Write the parameter reference to a cell far away from used range to avoid changing the used range
                    IRange lastDataCell = cell.Worksheet.GetLastDataCell();
                    // The scratch cell is one row below and one column right of the last data
                    // cell. It is recomputed for each unquoted argument.
                    IRange tempCell = cell.Worksheet.GetCell(lastDataCell.Row + 1, lastDataCell.Column + 1);
                    tempCell.Formula = parameter;
                    // Calculate makes Value reflect the formula just written instead of a stale
                    // result.
                    tempCell.Calculate();
                    // A null cell value leaves this slot null.
                    referenceParams[i] = tempCell.Value?.ToString();
                    tempCell.ClearContents(false);
                }
            }

            return referenceParams;
        }
        
    }
}
