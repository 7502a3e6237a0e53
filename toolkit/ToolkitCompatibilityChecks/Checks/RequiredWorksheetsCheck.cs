/*
 * Checks that the Front Page and Model sheets exist, and can rename them back when they were
 * renamed. For each missing sheet, Run resolves a defined name tied to it. If that name points at
 * a range, the sheet holding the range is kept as the renamed candidate. Fix acts only on what Run
 * recorded, so it must be called after Run on the same instance. Fix renames the candidates back
 * and removes them from the missing list. Both messages are built from the two collections that
 * Run fills and Fix changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class RequiredWorksheetsCheck : IFixableCompatibilityCheck
    {
        private readonly IWorkbook activeWorkbook;

        public string CheckName => "Required Worksheets Check";

        /// <summary>
        /// Maps each required sheet to a defined name whose range lies on that sheet. The sheet
        /// where the name's range is found is treated as the renamed original.
        /// </summary>
        private readonly Dictionary<string, string> namesReferencingRequiredWorksheets =
            new Dictionary<string, string>
                {
                    { "Front Page", "FP.Disclaimer" },
                    { "Model", "MO_Common_CompanyTitle" }
                };

        /// <summary>
        /// Keyed by required sheet name and holding the sheet found through its defined name. Run
        /// adds entries and Fix renames from them.
        /// </summary>
        private readonly Dictionary<string, IWorksheet> renamedRequiredWorksheets =
                    new Dictionary<string, IWorksheet>();

        /// <summary>
        /// Filled by Run. Fix removes each sheet it renames back, and what remains is reported as
        /// not found.
        /// </summary>
        private readonly List<string> missingWorksheets = new List<string>();

        public RequiredWorksheetsCheck(IWorkbook activeWorkbook)
        {
            this.activeWorkbook = activeWorkbook;
        }

        // required worksheets are SAVED within hidden names the Lanvora background references
        // if the worksheet is not found by its name, then check if the name that references it has you changed the worksheet name
        public CompatibilityCheckResult Run()
        {
            // This query is deferred, so the worksheet names are enumerated again for each
            // Contains call below.
            var workbookWorksheetNames = activeWorkbook.GetWorksheets().Select(x => x.Name);
            // Stays Yes unless some missing sheet has no resolvable name. A single untraceable
            // sheet makes the whole result not fixable.
            var isFixable = CompatibilityCheckResult.Fixable.Yes;
            foreach (var requiredWorksheetName in namesReferencingRequiredWorksheets.Keys)
            {
                // Contains uses default string equality, so "model" would not match "Model".
                if (workbookWorksheetNames.Contains(requiredWorksheetName)) continue;

                missingWorksheets.Add(requiredWorksheetName);
                IWorksheet renamedWorksheet = GetRequiredWorksheetByScopedName(requiredWorksheetName);

                if (renamedWorksheet == null)
                    isFixable = CompatibilityCheckResult.Fixable.No;
                else
                    renamedRequiredWorksheets.Add(requiredWorksheetName, renamedWorksheet);
            }

            // Passes only when no required sheet is missing. The description and the fixability
            // both reflect the lookups made above.
            return new CompatibilityCheckResult(
                CheckName,
                GetCheckResultDescription(isFixable),
                !missingWorksheets.Any(),
                isFixable
            );
        }
        
        /// <summary>
        /// Success means every missing sheet was renamed back. A sheet that Run could not trace
        /// stays in missingWorksheets and makes this false.
        /// </summary>
        public (bool FixSuccessful, string ResultMessage) Fix()
        {
            FixRenamedWorksheetName();
           
            return (!missingWorksheets.Any(), GetFixResultMessage());
        }
        
        private string GetCheckResultDescription(CompatibilityCheckResult.Fixable isFixable)
        {
            string description;
            if (missingWorksheets.Any())
            {
                description = "The following required worksheets are missing:" + Environment.NewLine;

                foreach (var missingWorksheet in missingWorksheets)
                {
                    description +=
                        Environment.NewLine +
                        $"\t\"{missingWorksheet}\"";
                    if (renamedRequiredWorksheets.ContainsKey(missingWorksheet))
                    {
                        description +=
                            $" which may have been renamed to \"{renamedRequiredWorksheets[missingWorksheet].Name}\"";
                    }
                }

                // The contact-support line appears only when at least one missing sheet could not
                // be traced through its name.
                if (isFixable == CompatibilityCheckResult.Fixable.No)
                {
                    description +=
                        Environment.NewLine + Environment.NewLine +
                        "Please contact support to fix this Lanvora Model.";
                }
            }
            else
            {
                description = "All required worksheets (Front Page and Model) are present.";
            }

            return description;
        }
        
        private IWorksheet GetRequiredWorksheetByScopedName(string worksheetName)
        {
            // When the name does not resolve to a range, ?. yields null, and Run treats that as
            // not fixable.
            return activeWorkbook
                .GetRangeByName(namesReferencingRequiredWorksheets[worksheetName])
                ?.Worksheet;
        }

        private string GetFixResultMessage()
        {
            var fixResult = string.Empty;

            if (renamedRequiredWorksheets.Any())
            {
                fixResult += "We were able to identify the following missing worksheets and rename them:";
                foreach (var fixedItem in renamedRequiredWorksheets)
                {
                    // The interpolation formats the IWorksheet object itself, so this text depends
                    // on its ToString rather than its Name property.
                    fixResult +=
                        Environment.NewLine +
                        $"{fixedItem.Key} was renamed to {fixedItem.Value}";
                }
            }

            if (missingWorksheets.Any())
            {
                // Inserts a blank line between the renamed list and the not-found list only when
                // the renamed part was written.
                if (!string.IsNullOrEmpty(fixResult))
                {
                    fixResult +=
                        Environment.NewLine + Environment.NewLine;
                }

                fixResult += "We were unable to find the following required worksheets:";

                foreach (var unfixable in missingWorksheets)
                {
                    fixResult +=
                        Environment.NewLine +
                        unfixable;
                }
            }
            else
            {
                // Reached when nothing remains missing. If no sheet was renamed, the message
                // starts with the two line breaks.
                fixResult +=
                    Environment.NewLine + Environment.NewLine +
                    "This issue has been fixed.";
            }
            
            return fixResult;
        }

        private void FixRenamedWorksheetName()
        {
            foreach (var fixableWorksheet in renamedRequiredWorksheets)
            {
                // The sheet takes back its required name, and removing it from missingWorksheets
                // makes Fix's flag and message reflect the rename.
                fixableWorksheet.Value.Name =
                    fixableWorksheet.Key;
                missingWorksheets.Remove(fixableWorksheet.Key);
            }
        }
    }
}
