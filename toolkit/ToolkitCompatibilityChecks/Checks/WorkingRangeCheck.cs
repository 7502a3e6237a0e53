/*
 * Checks that content on the Model and Drivers sheets stays inside the area the updater preserves.
 * For each sheet that exists, Run compares the last data cell with the row of the sheet's last-row
 * name and with the last period header column. A sheet that exceeds either bound is recorded. The
 * pass text lists the sheets present and the fail text lists the recorded ones. Results are marked
 * fixable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuavaNix;
using QuavaNix.Construct;
using Serilog;
using ToolkitUtilities;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class WorkingRangeCheck : ICompatibilityCheck
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly ILogger logger;
        public string CheckName => "Customizations are within the working range";
        
        /// <summary>
        /// Maps each sheet to the defined name whose row marks the last row of that sheet's working
        /// area.
        /// </summary>
        private readonly Dictionary<string, string> standardWorksheets = new Dictionary<string, string> {
            {"Model", "MO_Section_LastRow"},
            {"Drivers", "DW_Section_LastRow"}
        };
        
        /// <summary>
        /// Public, and appended to by Run without being cleared.
        /// </summary>
        public List<string> problematicWorksheets = new List<string>();

        public WorkingRangeCheck(IWorkbook activeWorkbook, ILogger logger)
        {
            lanvoraWorkbook = new LanvoraWorkbook(activeWorkbook);
            this.logger = logger;
        }

        public CompatibilityCheckResult Run()
        {
            foreach (var standardWorksheet in standardWorksheets.Keys)
            {
                var standardWknew = (StandardWorksheet)lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(standardWorksheet);
                // An absent sheet is skipped. It can neither fail the check nor appear in the pass
                // message.
                if (standardWknew.Worksheet != null)
                {
                    var lastFYColumn = standardWknew.ColumnManager.ColumnHeaders.Last().Value.Column;
                    var lastDataCell =  standardWknew.Worksheet.GetLastDataCell();
                    // The name is looked up through the workbook, and its row is the lower bound
                    // for data on this sheet.
                    var lastSectionRow = standardWknew.Worksheet.Workbook
                        .GetRangeByName(standardWorksheets[standardWorksheet]).Row;
                    var lastFYPeriodColumn = standardWknew.ColumnManager.PeriodHeaders.Last().Value.Column;
                    // Up to 20 columns past the last period header are allowed. With the last
                    // period header in column 100, last data in column 120 passes and column 121
                    // fails.
                    var isInvalidColumnSection = lastDataCell.Column - lastFYPeriodColumn > 20;
                    // Data on the same row as the last-row name passes, and any row below it
                    // fails.
                    var isInvalidRowSection = lastDataCell.Row > lastSectionRow;
                    
                    if (isInvalidRowSection || isInvalidColumnSection)
                    {
                        problematicWorksheets.Add(standardWknew.Name);
                    }
                }
            }

            var checkPassed = !(problematicWorksheets.Any());
            return new CompatibilityCheckResult(
                CheckName,
                checkPassed ? this.CreatePassedCheckMessage() : CreateFailedCheckMessage(),
                checkPassed,
                CompatibilityCheckResult.Fixable.Yes
            );
        }

        private string CreatePassedCheckMessage()
        {
            var stringBuilder = new StringBuilder("All of your customizations on the ");
            var standardWorksheetsWithPresent = new List<string>();
            foreach (var standardWorksheet in standardWorksheets.Keys)
            {
                // Uses the same presence test as Run, so the pass text names only the sheets that
                // were actually checked.
                if (lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(standardWorksheet).Worksheet !=
                    null)
                {
                    standardWorksheetsWithPresent.Add(standardWorksheet);
                }
            }

            stringBuilder.Append(StringHelper.CreateWorksheetListString(standardWorksheetsWithPresent));
            stringBuilder.Append(" are within the working range boundaries. " + Environment.NewLine + Environment.NewLine +
                                 "The working range boundaries are:" + Environment.NewLine +
                                 "\t- Horizontally: Between column A and the last fiscal year column" + Environment.NewLine +
                                 "\t- Vertically: Between row 5 and the last row of data" + Environment.NewLine + Environment.NewLine);
            return stringBuilder.ToString();
        }
        
        private string CreateFailedCheckMessage()
        {
            var stringBuilder = new StringBuilder("There is work on the ");
            // StringHelper joins the recorded sheet names into the readable list that opens the
            // failure text.
            stringBuilder.Append(StringHelper.CreateWorksheetListString(problematicWorksheets));
            stringBuilder.Append(" that will not be preserved by the Updater because it is not within the working range. To ensure that all of your customizations are preserved by the Updater, please move your work to a new worksheet or within the working range boundaries:" + Environment.NewLine + Environment.NewLine +
                                 "\t- Horizontally: Between column A and the last fiscal year column" + Environment.NewLine +
                                 "\t- Vertically: Between row 5 and the last row of data" + Environment.NewLine + Environment.NewLine);
            
            return stringBuilder.ToString();
        }
    }
}
