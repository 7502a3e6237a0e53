using QuavaNix.Construct;

namespace WorkbookDiffer.Constructs.WorkbookDifferCells
{
    public class FormulaCell : DifferCell
    {
        public FormulaCell(IndexedCell indexedCell, StandardWorksheet workbookDifferWorksheet)
            : base(indexedCell)
        {
            WorkbookDifferWorksheet = workbookDifferWorksheet;
        }

        /// <summary>
        /// The standard worksheet of the workbook the cell belongs to, used to parse the formula relationally
        /// </summary>
        public StandardWorksheet WorkbookDifferWorksheet { get; }

        /// <summary>
        /// Null when the cell has no formula.
        /// </summary>
        public string Formula => Cell.Formula?.ToString();

        /// <summary>
        /// Compares this formula with the other cell's formula, relationally when the texts differ
        /// </summary>
        public FormulaDiffResults CheckFormulas(FormulaCell otherFormulaCell)
        {
            // Builds a new result on each call. Only CellDiff caches the outcome.
            return new FormulaDiffResults(this, otherFormulaCell);
        }
    }
}
