/*
 * Alert for a row skipped because no placement was given; like RowNotPlacedDueToAlert, it says
 * "inserted" or "moved" depending on whether the named range exists.
 */
using ResearchUtilities.Operations.Constructs;
using XlInterface;

namespace ResearchUtilities.ModelModifications.UserMessages
{
    public class RowNotPlacedDueToMissingPlacementAlert : Alert
    {
        private const string AlertTitle = "Row(s) Not Placed";

        public RowNotPlacedDueToMissingPlacementAlert(string identifier, IWorkbook workbook)
            : base(AlertTitle, GetMessage(identifier, workbook), false)
        {
        }

        private static string GetMessage(string identifier, IWorkbook workbook)
        {
            // A null lookup result means the name is not in the workbook yet, so the row would
            // have been inserted.
            var rowantedAction = workbook.GetRangeByName(identifier) == null ? "inserted" : "moved";

            return $"{identifier} was not {rowantedAction} since the row placement information was not specified.";
        }
    }
}
