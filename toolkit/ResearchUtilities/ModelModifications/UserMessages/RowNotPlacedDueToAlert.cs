/*
 * Alert for rows that could not be placed. The one-row form asks the workbook whether the row
 * already exists to choose its wording; the many-row form lists every identifier before the shared
 * detail text.
 */
using System.Collections.Generic;
using ResearchUtilities.Operations.Constructs;
using XlInterface;

namespace ResearchUtilities.ModelModifications.UserMessages
{
    public class RowNotPlacedDueToAlert : Alert
    {
        private const string AlertTitle = "Row(s) Not Placed";

        public RowNotPlacedDueToAlert(string identifier, IWorkbook workbook, string messageDetail)
            : base(AlertTitle, GetMessage(identifier, workbook, messageDetail), false)
        {
        }

        public RowNotPlacedDueToAlert(IEnumerable<string> identifiers, string messageDetail)
            : base(AlertTitle, GetMessage(identifiers, messageDetail), false)
        {
        }

        private static string GetMessage(string identifier, IWorkbook workbook, string messageDetail)
        {
            // If no named range matches the identifier, the row was new and the wording is
            // "inserted"; an existing range means the row was being "moved".
            var rowantedAction = workbook.GetRangeByName(identifier) == null ? "inserted" : "moved";

            return $"{identifier} was not {rowantedAction} due to an error: {messageDetail}";
        }

        private static string GetMessage(IEnumerable<string> identifiers, string messageDetail)
        {
            // Each identifier goes on its own line, then a blank line precedes the detail;
            // ["A","B"] with "err" gives "...placed:\nA\nB\n\nerr".
            return $"The follow rows could not be inserted/placed:\n{string.Join("\n", identifiers)}\n\n{messageDetail}";
        }
    }
}
