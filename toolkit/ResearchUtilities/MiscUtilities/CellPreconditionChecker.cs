/*
 * Checks that each cell of a range lies on a standard worksheet of the given workbook, and returns
 * an OpResult marked complete on success or carrying one user error.
 */
using QuavaNix;
using ResearchUtilities.Operations.Constructs;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public class CellPreconditionChecker
    {
        public static OpResult TestCellsAreInStandardWorksheet(IRange cells, LanvoraWorkbook lanvoraWorkbook, string errorMessageTitle)
        {
            var opResult = new OpResult();
            foreach (var cell in cells.GetCells())
            {
                // A null workbook also yields null here, so the first cell then fails the check.
                var currentStandardWorksheet = lanvoraWorkbook?.GetStandardWorksheetByRange(cell);
                if (currentStandardWorksheet == null)
                {
                    opResult.AddUserMessage(new Error(errorMessageTitle, "An invalid worksheet was selected. Please select a cell in standard worksheets."));
                    return opResult;
                }
            }

            opResult.SetOperationComplete();
            return opResult;
        }
    }
}
