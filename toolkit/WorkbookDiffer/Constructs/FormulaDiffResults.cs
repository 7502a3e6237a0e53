/*
 * Decides whether two formula cells mean the same thing. Identical raw formula text counts as the
 * same at once. Otherwise each formula is parsed into relational form by its own workbook, which
 * is given the other workbook too. Both results are normalized with FormulaCleaner and compared as
 * strings.
 */
using QuavaNix.RelationalTranslating.Constructs;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace WorkbookDiffer.Constructs
{
    public class FormulaDiffResults
    {
        public RelationalFormula? CustomRelationalFormula { get; }
        public RelationalFormula? OriginalRelationalFormula { get; }
        public bool AreSame { get; }

        public FormulaDiffResults(FormulaCell customFormulaCell, FormulaCell originalFormulaCell)
        {
            // Short path: on an exact text match both relational formulas stay null, so callers
            // must not expect them when AreSame is true.
            if (customFormulaCell.Formula == originalFormulaCell.Formula)
            {
                AreSame = true;

                return;
            }

            // Each side is parsed by the workbook that owns the cell, with the other side's
            // workbook passed in. This lets references come out in a shared relational form
            // instead of as raw addresses.
            CustomRelationalFormula = customFormulaCell.WorkbookDifferWorksheet.LanvoraWorkbook.ParseFormula(
                customFormulaCell.Cell,
                originalFormulaCell.WorkbookDifferWorksheet.LanvoraWorkbook);

            OriginalRelationalFormula = originalFormulaCell.WorkbookDifferWorksheet.LanvoraWorkbook.ParseFormula(
                originalFormulaCell.Cell,
                customFormulaCell.WorkbookDifferWorksheet.LanvoraWorkbook);

            // Cleaning removes spacing and "=+" differences, so formulas that differ only in that
            // way still compare equal.
            string cleanedCustomFormula = FormulaCleaner.GetCleanedFormulaString(CustomRelationalFormula.Value.RelationalFormulaString);
            string cleanedOriginalFormula = FormulaCleaner.GetCleanedFormulaString(OriginalRelationalFormula.Value.RelationalFormulaString);

            AreSame = CustomRelationalFormula != null &&
                OriginalRelationalFormula != null &&
                cleanedCustomFormula.Equals(cleanedOriginalFormula);
        }
    }
}
