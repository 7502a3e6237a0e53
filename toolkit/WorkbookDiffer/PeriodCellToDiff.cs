/*
 * Pairs a period category with a cell type as one entry in the diffing options.
 */
namespace WorkbookDiffer
{
    public class PeriodCellToDiff
    {
        public PeriodCellToDiff(PeriodTypesToDiff periodType, CellType cellType)
        {
            PeriodType = periodType;
            CellType = cellType;
        }

        public PeriodTypesToDiff PeriodType { get; }
        public CellType CellType { get; }
    }
}
