/*
 * Finds formulas of the form INDEX(row name, optional 0 or 1, MATCH(...,MO_Common_ColumnHeader,0)
 * plus or minus n) and rewrites each into a plain reference to one cell. The target column is not
 * taken from the MATCH text: GetModelFiscalPeriodCell reads the fiscal period in the
 * GD_Item_FiscalPeriod column on the formula cell's row and finds that period among the model's
 * columns, and GetModelBasePeriodCell shifts that column by the offset. The row comes from the
 * named range inside INDEX, read through a Guidance sheet cell when it is an INDIRECT. The two
 * HashSet helpers only collect the distinct MATCH-plus-offset texts and offset texts of a formula.
 */
using static GardaNia.LanvoraNames;
using QuavaNix.Construct;
using ResearchUtilities.Operations.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public static class IndexMatchOffsetFormulaRemover
    {
        /// <summary>
        /// Groups: RowName allows letters, digits, parentheses and underscores, so INDIRECT(B7)
        /// fits; Match is the whole MATCH call; Offset is a signed integer. No spaces are allowed,
        /// e.g. INDEX(MO_Sales,1,MATCH("FY1",MO_Common_ColumnHeader,0)-1).
        /// </summary>
        public static readonly Regex IndexMatchOffsetRegex = new Regex(@"INDEX\((?<RowName>[A-Z0-9\(\)_]+)\,[01]?,(?<Match>MATCH\([A-Z0-9-\""]+,MO_Common_ColumnHeader,0\))(?<Offset>[+-]\d+)\)", RegexOptions.IgnoreCase);
        public static bool ContainsIndexMatchOffsetFormula(IRange cell)
        { 
            if (!cell.HasFormula)
            {
                return false;
            }
            return IndexMatchOffsetRegex.IsMatch(cell.Formula.ToString());
        }
        public static IEnumerable<IRange> GetCellsWithIndexMatchOffsetFormulas(IWorksheet worksheet)
        {
            // Only formula cells of the used range are scanned.
            return worksheet.UsedRange.GetEnumerableFormulaCells().Where(ContainsIndexMatchOffsetFormula);
        }

        public static OpResult ReplaceIndexMatchOffsetWithDirectCellReference(QuavaNix.LanvoraWorkbook lanvoraWorkbook, IRange formulaCell)
        {
            if (!formulaCell.HasFormula)
            {
                return new OpResult(new Error("INDEX-Offset Conversion Error", $"The cell {formulaCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: true)} does not contain a formula with an INDEX-offset."));
            }

            var formula = formulaCell.Formula.ToString();
            var matches = IndexMatchOffsetRegex.Matches(formula);
            if (matches.Count == 0)
            {
                return new OpResult(new Error("INDEX-Offset Conversion Error", $"The cell {formulaCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: true)} does not contain a formula with an INDEX-offset."));
            }

            // string.Replace swaps every occurrence of the matched text, so a repeated INDEX-MATCH
            // is already resolved on its first pass.
            foreach (Match match in matches)
            {
                var referencedCellAddress = GetDirectCellReferenceFromIndexMatchOffset(match.Value, formulaCell, lanvoraWorkbook);
                if (referencedCellAddress == null)
                {
                    // Returning here leaves the cell unchanged, because the rewritten formula is
                    // written only after every match converts.
                    return new OpResult(new Error("INDEX-Offset Conversion Error", $"Could not convert the INDEX-offset formula {match.Value} into a direct cell reference in cell {formulaCell.GetAddress(rowAbsolute: false, columnAbsolute: false, includeSheet: false, includeWorkbook: true)}."));
                }
                formula = formula.Replace(match.Value, referencedCellAddress);
            }
            
            formulaCell.Formula = formula;
            return new OpResult(true);
        }

        public static string GetDirectCellReferenceFromIndexMatchOffset(string indexMatchOffset, IRange cellWithIndexOffsetFormula, QuavaNix.LanvoraWorkbook lanvoraWorkbook)
        {
            var match = IndexMatchOffsetRegex.Match(indexMatchOffset); // Should *definitely* match at this point
            if (match.Length == 0)
            {
                return null;
            }
            var rowName = match.Groups["RowName"].Value;
            if (rowName.StartsWith("INDIRECT"))
            {
                // Takes the text inside the first parentheses, so "INDIRECT(B7)" gives "B7", and
                // the value of Guidance!B7 becomes the range name.
                var indirectAddress = rowName.Split('(', ')')[1];
                rowName = cellWithIndexOffsetFormula.Workbook.GetRangeByAddress("Guidance!" + indirectAddress).Value.ToString();
            }
            var modelFiscalPeriodCell = GetModelFiscalPeriodCell(lanvoraWorkbook, cellWithIndexOffsetFormula);

            var referencedModelCell = GetModelBasePeriodCell(match.Value, modelFiscalPeriodCell);
            if (referencedModelCell == null)
            {
                return null;
            }
            // Moves the named range to the computed column and returns its address with relative
            // row and column, no sheet part but the workbook part, following GetAddress's
            // parameter order.
            return cellWithIndexOffsetFormula.Workbook.GetRangeByName(rowName).ChangeColumns(referencedModelCell.Column).GetAddress(false, false, false, true);
        }
        public static IRange GetModelBasePeriodCell(string indexMatchOffsetFormula, IRange modelFiscalPeriodCell)
        {
            var match = IndexMatchOffsetRegex.Match(indexMatchOffsetFormula);
            var offset = match.Groups["Offset"].Value;

            // The offset will be either '+n' or '-n' where n is a number.
            if (int.TryParse(offset, out int offsetValue))
            {
                // E.g. a period cell in column 10 with offset "-2" gives column 8; an empty Offset
                // group fails parsing and yields null.
                var offsetColumn = modelFiscalPeriodCell.Column + offsetValue;
                return modelFiscalPeriodCell.ChangeColumns(offsetColumn);
            }
            return null;
        }
        public static IRange GetModelFiscalPeriodCell(QuavaNix.LanvoraWorkbook lanvoraWorkbook, IRange cell)
        {
            var modelFiscalPeriod = lanvoraWorkbook.Workbook.GetRangeByName("GD_Item_FiscalPeriod").ChangeRows(cell.Row).Value.ToString();
            // The period is located by its identifier string and its row-5 cell is returned; only
            // that cell's column is used afterwards.
            return lanvoraWorkbook.Model.ColumnManager.GetPeriodByIdentifierString(modelFiscalPeriod).GetRowCell(5);
        }

        public static HashSet<string> GetUniqueMatchOffset(IRange cell)
        {
            var matches = IndexMatchOffsetRegex.Matches(cell.Formula.ToString());
            var result = new HashSet<string>();
            foreach (Match match in matches)
            {
                // Joins the MATCH call with its offset, so the same MATCH with +1 and with -1
                // gives two entries.
                var str = match.Groups["Match"].Value + match.Groups["Offset"].Value;
                result.Add(str);
            }

            return result;
        }

        public static HashSet<string> GetUniqueOffsets(IRange cell)
        {
            var matches = IndexMatchOffsetRegex.Matches(cell.Formula.ToString());
            var result = new HashSet<string>();
            foreach (var cur in matches)
            {
                // Collects only the offset texts such as "+1" and "-2"; "+1" and "+01" stay
                // distinct strings.
                var offset = ((Match)cur).Groups["Offset"].Value;
                result.Add(offset);
            }

            return result;
        }
    }
}
