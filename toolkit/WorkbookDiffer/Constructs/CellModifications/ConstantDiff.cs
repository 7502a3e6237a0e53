using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace WorkbookDiffer.Constructs.CellModifications
{
    /// <summary>
    /// The diff of two cells of which at most one holds a formula
    /// </summary>
    public class ConstantDiff : CellDiff
    {
        public ConstantDiff(Column column, DifferCell modifiedCell, DifferCell originCell)
            : base(column, modifiedCell, originCell)
        {
        }

        protected override bool CheckDataChange()
        {
            // A change of kind, such as blank to constant or constant to formula, counts as a data
            // change whatever the values.
            if (ModifiedCell.GetType() != OriginCell.GetType())
            {
                return true;
            }

            // Only constants compare values. Two cells of the same non-constant kind count as
            // unchanged here.
            return ModifiedCell is ConstantCell && !Equals(ModifiedCell.Cell.Value, OriginCell.Cell.Value);
        }
    }
}
