/*
 * Checks that every background name the updater needs exists and still resolves. Run takes the
 * list from UpdaterRequireNames. Each name that is missing, contains #REF! in its formula, or (for
 * FP.DataSourceName only) refers to no range is logged and added to problematicNames. The failure
 * text is then built from that list. The result is marked fixable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Serilog;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class UpdateRequiredNamesCheck : ICompatibilityCheck
    {
        private readonly IWorkbook workbook;
        private readonly ILogger logger;
        public string CheckName => "Update Required Names Value";

        private readonly string checkPassed =
            "All required names are present and having a valid value.";

        private readonly string checkFailed =
            "The update failed because this workbook is missing required background names.";

        /// <summary>
        /// Public, and Run appends to it without clearing it, so entries accumulate over repeated
        /// runs on one instance.
        /// </summary>
        public List<string> problematicNames = new List<string>();

        public UpdateRequiredNamesCheck(IWorkbook activeWorkbook, ILogger logger)
        {
            workbook = activeWorkbook;
            this.logger = logger;
        }

        public CompatibilityCheckResult Run()
        {
            var updaterRequireNames = new UpdaterRequireNames(workbook);
            foreach (var nameToCheck in updaterRequireNames.GetNames())
            {
                var doesNameExist = workbook.CheckNameExists(nameToCheck);
                // This is fetched even for a missing name. The || below short-circuits on
                // !doesNameExist, so its members are not read in that case.
                var nameObject = workbook.GetNamedItem(nameToCheck);
                // && binds tighter than ||, so the RefersToRange null test applies only when the
                // name is FP.DataSourceName.
                if (!doesNameExist
                    || (nameObject.RefersTo).Contains("#REF!")

                    // this special check is to make sure FPDataSourceName (set during snapshot creation) still points to something.
                    || nameToCheck.Equals("FP.DataSourceName") && nameObject.RefersToRange == null)
                {
                    problematicNames.Add(nameToCheck);
                    // logger is optional, and ?. skips logging when it is null. Each failure logs
                    // the general message and then the failing name.
                    logger?.Error(checkFailed);
                    logger?.Error("Failed name: " + nameToCheck);
                }
            }

            var checkPassed = !problematicNames.Any();
            return new CompatibilityCheckResult(
                CheckName,
                checkPassed ? this.checkPassed : CreateFailedCheckDescription(),
                checkPassed,
                CompatibilityCheckResult.Fixable.Yes
            );
        }
        
        private string CreateFailedCheckDescription()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(this.checkFailed);
            stringBuilder.AppendLine("Failed Name: ");
            foreach (var problematicName in problematicNames)
            {
                stringBuilder.AppendLine(problematicName);
            }

            return stringBuilder.ToString();
        }
    }
}
