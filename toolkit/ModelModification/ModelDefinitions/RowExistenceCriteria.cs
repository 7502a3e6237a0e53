/*
 * Decides whether a row modification's preconditions hold by checking workbook names: every
 * required name must resolve and no forbidden name may. All failures are gathered into one
 * message. ApplicablePeriodLayout is not read by the evaluation.
 */
using ModelModification.RowDefinitions;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelModification.ModelDefinitions
{
    public class RowExistenceCriteria
    {
        public RowExistenceCriteria(IEnumerable<string> requiredPreExistingRanges = null)
        {
            // A null argument becomes an empty list, which produces no failure message. Forbidden
            // stays null.
            RequiredPreExistingRanges = requiredPreExistingRanges?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// This constructor leaves both lists null, which EvaluateExistenceCriteria treats as an
        /// immediate pass.
        /// </summary>
        public RowExistenceCriteria() {}
        public List<string> RequiredPreExistingRanges { get; set; }
        public List<string> ForbiddenPreExistingRanges { get; set; }
        public List<PeriodLayout> ApplicablePeriodLayout { get; set; }

        /// <summary>
        /// Returns an empty string for a null or empty list, or when no name matches the predicate.
        /// Otherwise the matching names are comma-joined into {0}. For example, ["A","B"] with only
        /// B failing gives "The required names did not exist: B".
        /// </summary>
        private static string GetFailureMessage(List<string> names, Func<string, bool> predicate, string failureMessage)
        {
            if (names == null || !names.Any())
                return string.Empty;
            var listOfProblematicNames = names.Where(predicate).ToList();
            return !listOfProblematicNames.Any() ? string.Empty : string.Format(failureMessage, string.Join(", ", listOfProblematicNames));
        }
        public RowExistenceCriteriaResult EvaluateExistenceCriteria(LanvoraWorkbook lanvoraWorkbook)
        {
            if (RequiredPreExistingRanges == null && ForbiddenPreExistingRanges == null)
                return new RowExistenceCriteriaResult(true, null);
            var requiredFailureMessage = GetFailureMessage(RequiredPreExistingRanges, p => lanvoraWorkbook.Workbook.GetRangeByName(p) == null, "The required names did not exist: {0}");
            var forbiddenFailureMessage = GetFailureMessage(ForbiddenPreExistingRanges, p => lanvoraWorkbook.Workbook.GetRangeByName(p) != null, "The forbidden names exist: {0}");
            // When required names fail, the message is the required text, a newline, then the
            // forbidden text (possibly empty). Otherwise it is the forbidden text alone.
            if (!string.IsNullOrEmpty(requiredFailureMessage) || !string.IsNullOrEmpty(forbiddenFailureMessage))
                return new RowExistenceCriteriaResult(false,
                    !string.IsNullOrEmpty(requiredFailureMessage)
                        ? requiredFailureMessage + Environment.NewLine + forbiddenFailureMessage
                        : forbiddenFailureMessage);

            return new RowExistenceCriteriaResult(true, null);
        }
    }
}
