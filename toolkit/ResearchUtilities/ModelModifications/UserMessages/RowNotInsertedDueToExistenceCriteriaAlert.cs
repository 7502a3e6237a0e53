/*
 * Alert for a row that was skipped because its existence criteria failed, shown under a fixed
 * title.
 */
using ResearchUtilities.Operations.Constructs;

namespace ResearchUtilities.ModelModifications.UserMessages
{
    public class RowNotInsertedDueToExistenceCriteriaAlert : Alert
    {
        private const string AlertTitle = "Row Was Not Inserted";

        public RowNotInsertedDueToExistenceCriteriaAlert(string identifier, string existenceCriteriaFailureMessage)
            : base(AlertTitle, GetMessage(identifier, existenceCriteriaFailureMessage), false)
        {
        }

        private static string GetMessage(string identifier, string existenceCriteriaFailureMessage)
        {
            // For example, identifier "Revenue" and detail "X" give "Revenue was not inserted due
            // to a failing existence criteria. X".
            return $"{identifier} was not inserted due to a failing existence criteria. {existenceCriteriaFailureMessage}";
        }
    }
}
