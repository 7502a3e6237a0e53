/*
 * Runs an ordered list of compatibility checks on one workbook and sends the pass flag of each
 * check that ran to analytics. The period header check is appended last, and only when custom
 * column support is off. A failed required-names check stops the loop, so none of the later checks
 * run. An exception thrown by a check, such as the duplicate-period error, leaves RunChecks before
 * tracking.
 */
using System;
using System.Collections.Generic;
using MdsRequests.Auth.App;
using Serilog;
using ToolkitCompatibilityChecks.Checks;
using ToolkitUtilities.Segment;
using XlInterface;

namespace ToolkitCompatibilityChecks
{
    public class CompatibilityCheckRunner
    {
        private readonly IWorkbook customWorkbook;
        private readonly UserProfile userProfile;
        private readonly ILogger logger;
        private bool customColumnSupportEnabled;

        /// <summary>
        /// Expression-bodied, so every read builds new check objects with empty state.
        /// </summary>
        private List<ICompatibilityCheck> ChecksToRun =>
            new List<ICompatibilityCheck>
            {
                new UpdateRequiredNamesCheck(customWorkbook, logger),
                new RequiredWorksheetsCheck(customWorkbook),
                new WorkingRangeCheck(customWorkbook, logger),
                new ExcessiveUnusedColumnsCheck(customWorkbook),
                new ExcessiveDefinedNamesCheck(customWorkbook)
            };
        
        public CompatibilityCheckRunner(IWorkbook activeWorkbook, UserProfile userProfile, ILogger logger = null, bool customColumnSupportEnabled = false)
        {
            customWorkbook = activeWorkbook;
            this.userProfile = userProfile;
            this.logger = logger;
            this.customColumnSupportEnabled = customColumnSupportEnabled;
        }
        
        public List<CompatibilityCheckResult> RunChecks()
        {
            var checkResults = new Dictionary<string, object>();
            var checkPassResultList = new List<CompatibilityCheckResult>();
            var checksToRun = ChecksToRun;

            if (!customColumnSupportEnabled)
            {
                checksToRun.Add(new PeriodHeaderFormatCheck(customWorkbook));
            }

            foreach (var check in checksToRun)
            {
                var result = check.Run();
                checkPassResultList.Add(result);
                // Dictionary.Add throws on a repeated key, so every check in the list needs a
                // distinct CheckName.
                checkResults.Add(result.CheckName, result.CheckPassed);

                // Matched against the literal CheckName of UpdateRequiredNamesCheck, so the two
                // strings must stay identical for the early stop to work.
                if (result.CheckName.Equals("Update Required Names Value") && !result.CheckPassed)
                {
                    break;
                }
            }

            // Called after the loop, so a run stopped early reports only the checks that actually
            // ran.
            ToolkitSegmentWrapper.Track(userProfile, "Toolkit Compatibility Checks Results", checkResults);
            return checkPassResultList;
        }
    }
}
