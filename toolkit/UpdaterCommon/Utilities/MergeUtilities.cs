/*
 * An extension that tells whether a cell's row lies at or below the row of the named range
 * MO_Section_ModelChecks.
 */
using XlInterface;

namespace UpdaterCommon.Utilities
{
    public static class MergeUtilities
    {
        public static bool IsOutsideWorkingRange(this IRange cell)
        {
            int row = cell.Row;
            // The name is looked up on every call, and it must exist in the cell's workbook.
            int modelChecksRow = cell.Workbook.GetRangeByName("MO_Section_ModelChecks").Row;

            return row >= modelChecksRow;
        }
    }
}
