/*
 * A diffed cell holding a value; ConstantDiff compares two of these by Value.
 */
using QuavaNix.Construct;

namespace WorkbookDiffer.Constructs.WorkbookDifferCells
{
    public class ConstantCell : DifferCell
    {
        public ConstantCell(IndexedCell indexedCell)
            : base(indexedCell)
        {
        }
    }
}
