/*
 * A diffed cell without content; in ConstantDiff, two such cells never make a data change.
 */
using QuavaNix.Construct;

namespace WorkbookDiffer.Constructs.WorkbookDifferCells
{
    public class BlankCell : DifferCell
    {
        public BlankCell(IndexedCell indexedCell)
            : base(indexedCell)
        {
        }
    }
}
