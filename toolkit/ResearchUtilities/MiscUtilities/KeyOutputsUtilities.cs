/*
 * Decides whether a key-output cell formula is a bare reference, either a named range with row
 * names in the model or a single cell address, and resolves it to a range.
 */
using System;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public static class KeyOutputsUtilities
    {
        public static bool KeyOutputFormulaIsValid(LanvoraWorkbook lanvoraWorkbook, string keyOutputCellFormula)
        {
            // Strips every '=' and '+', so "=+MO_Revenue" becomes "MO_Revenue" and "=B12" becomes
            // "B12".
            var formula = keyOutputCellFormula.Replace("=", string.Empty).Replace("+", string.Empty);

            return FormulaIsNamedRangeReference(lanvoraWorkbook, formula) || FormulaIsDirectCellReference(formula);
        }

        public static IRange GetKeyOutputRangeFromFormula(LanvoraWorkbook lanvoraWorkbook, string keyOutputCellFormula)
        {
            var formula = keyOutputCellFormula.Replace("=", string.Empty).Replace("+", string.Empty);

            if(FormulaIsNamedRangeReference(lanvoraWorkbook, formula))
            {
                // The named-range check wins over the address check; a direct address is read on
                // the Model worksheet, anything else gives null.
                return lanvoraWorkbook.Workbook.GetRangeByName(formula);
            }
            if(FormulaIsDirectCellReference(formula))
            {
                return lanvoraWorkbook.Model.Worksheet.GetRange(formula);
            }

            return null;
        }

        private static bool FormulaIsNamedRangeReference(LanvoraWorkbook lanvoraWorkbook, string trimmedFormula)
        {
            var namesExists = lanvoraWorkbook.NamesManager.NamedRangeExists(trimmedFormula);

            // The name must exist in the workbook and also have row names in the model's worksheet
            // names manager.
            return namesExists && lanvoraWorkbook.Model.WorksheetNamesManager.GetRowNamesByRowName(trimmedFormula) != null;
        }

        private static bool FormulaIsDirectCellReference(string trimmedFormula)
        {
            var matches = AddressParser.GetCellAddresses(trimmedFormula);
            // Exactly one address must be found and it must equal the whole text, so "B12*2" fails
            // though it contains B12.
            return matches.Count() == 1 && matches.First().Success && matches.First().Value == trimmedFormula;
        }
    }
}
