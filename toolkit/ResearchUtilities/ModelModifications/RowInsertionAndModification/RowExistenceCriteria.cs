using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Constants;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    public class RowExistenceCriteria
    {
        /// <summary>
        /// A call with no arguments resolves to the parameterless constructor below, not this one.
        /// So the empty list here only appears when this overload is chosen.
        /// </summary>
        public RowExistenceCriteria(IEnumerable<string> requiredPreExistingRanges = null)
        {
            RequiredPreExistingRanges = requiredPreExistingRanges?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Leaves every list null, which EvaluateExistenceCriteria treats as no criteria.
        /// </summary>
        public RowExistenceCriteria()
        {
        }

        /// <summary>
        /// REQUIRED=IF_ROW_ADDED is a row that is only added if a particular type of modification specification is included. By specifying this attribute, this
        /// row will be automatically skipped from adding if the required criteria are not met.
        /// </summary>
        public List<string> RequiredPreExistingRanges { get; set; }
        /// <summary>
        /// An example is REQUIRED=NAME_NOT_EXISTS, this means the row cannot exist in the workbook for this row to be added.
        /// </summary>
        public List<string> ForbiddenPreExistingRanges { get; set; }
        /// <summary>
        /// Only add this row if the workbook is in a particular period layout
        /// </summary>
        public List<PeriodLayout> ApplicablePeriodLayout { get; set; }

        /// <summary>
        /// An empty string means no failure, including for a null or empty list. The predicate
        /// selects the failing names, and failureMessage needs a {0} slot. For example, names A and
        /// B with only B missing give "The required names did not exist: B".
        /// </summary>
        private static string GetFailureMessage(List<string> names, Func<string, bool> predicate, string failureMessage)
        {
            if (names == null || !names.Any())
            {
                return string.Empty;
            }

            List<string> missingRequiredNames = names.Where(predicate).ToList();

            return !missingRequiredNames.Any()
                ? string.Empty
                : string.Format(failureMessage, string.Join(", ", missingRequiredNames));
        }

        public RowExistenceCriteriaResult EvaluateExistenceCriteria(LanvoraWorkbook lanvoraWorkbook)
        {
            // Both null passes without touching the workbook. GetFailureMessage also treats a
            // single null list as passing.
            if (RequiredPreExistingRanges == null && ForbiddenPreExistingRanges == null)
            {
                return new RowExistenceCriteriaResult(true);
            }
            
            string requiredRangesResult = GetFailureMessage(RequiredPreExistingRanges,
                p => lanvoraWorkbook.Workbook.GetRangeByName(p) == null,
                "The required names did not exist: {0}");
            string forbiddenRangesResult = GetFailureMessage(ForbiddenPreExistingRanges,
                p => lanvoraWorkbook.Workbook.GetRangeByName(p) != null,
                "The forbidden names exist: {0}");

            // Either failure fails the row. Required failures come first, followed by a newline
            // and then any forbidden failures.
            if (!string.IsNullOrEmpty(requiredRangesResult) || !string.IsNullOrEmpty(forbiddenRangesResult))
            {
                return new RowExistenceCriteriaResult(false,
                    !string.IsNullOrEmpty(requiredRangesResult)
                        ? requiredRangesResult + Environment.NewLine + forbiddenRangesResult
                        : forbiddenRangesResult);
            }

            return new RowExistenceCriteriaResult(true);
        }
    }

    public class RowNameProperties
    {
        public string RowName { get; set; }
        public string RowColumnADescription { get; set; }
        public string SectionRowName { get; set; }
        public string SectionDescription { get; set; }
        public string WorksheetName { get; set; }
        public string Notes { get; set; }

        public RowNameProperties()
        {
        }

        public RowNameProperties(string rowName, string rowColumnADescription, string sectionRowName,
            string sectionDescription, string worksheetName)
        {
            RowName = rowName;
            RowColumnADescription = rowColumnADescription;
            SectionRowName = sectionRowName;
            SectionDescription = sectionDescription;
            WorksheetName = worksheetName;
        }
    }
}
