/*
 * Decides whether two formula cells differ in data. It asks FormulaCell.CheckFormulas for a
 * FormulaDiffResults and negates its AreSame flag.
 */
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace WorkbookDiffer.Constructs.CellModifications
{
    /// <summary>
    /// The diff of two formula cells, compared relationally
    /// </summary>
    public class FormulaDiff : CellDiff
    {
        public FormulaDiff(Column column, FormulaCell modifiedCell, FormulaCell originCell)
            : base(column, modifiedCell, originCell)
        {
        }

        protected override bool CheckDataChange()
        {
            // Both casts hold because the only constructor accepts FormulaCell arguments.
            return !((FormulaCell)ModifiedCell).CheckFormulas((FormulaCell)OriginCell).AreSame;
        }
    }
}
