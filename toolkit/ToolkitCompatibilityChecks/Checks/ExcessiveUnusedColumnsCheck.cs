/*
 * Flags each worksheet whose last data cell lies beyond column 2,000. Run walks every worksheet
 * once and collects the names of the sheets that go over. It then returns either the fixed pass
 * text or a failure text listing those sheets. The result is marked fixable in both cases.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class ExcessiveUnusedColumnsCheck : ICompatibilityCheck
    {
        private const int ColumnLimit = 2000;
        private readonly IWorkbook workbook;
        public string CheckName => "Excessive Unused Columns";

        private string checkPassed =
            "We did not detect any excessive unused columns in this workbook.";

        public ExcessiveUnusedColumnsCheck(IWorkbook activeWorkbook)
        {
            workbook = activeWorkbook;
        }

        public CompatibilityCheckResult Run()
        {
            var problematicWorksheets = new List<string>();
            foreach (var worksheet in workbook.GetWorksheets())
            {
                // Only the column of the last data cell is compared. A sheet whose last data cell
                // is in column 2,000 passes, and one in column 2,001 is listed.
                if (worksheet.GetLastDataCell().Column > ColumnLimit)
                {
                    problematicWorksheets.Add(worksheet.Name);
                }
            }

            var checkPassed = !problematicWorksheets.Any();
            return new CompatibilityCheckResult(
                CheckName,
                checkPassed ? this.checkPassed : CreateFailedCheckMessage(problematicWorksheets),
                checkPassed,
                CompatibilityCheckResult.Fixable.Yes
            );
        }

        private string CreateFailedCheckMessage(List<string> problematicWorksheets)
        {
            // The header text spells out 2,000 literally, so it has to change together with
            // ColumnLimit.
            var stringBuilder = new StringBuilder("The following worksheet(s) contain more than 2,000 columns:\n");
            foreach (string worksheet in problematicWorksheets)
            {
                // Each sheet name goes on its own tab-indented bullet line. The closing advice is
                // appended after the last bullet with no trailing newline.
                stringBuilder.AppendLine("\t- " + worksheet);
            }

            stringBuilder.Append(
                "Worksheets containing this many columns can cause the Updater to slow down or freeze. If you are not using these columns, please delete all columns to the right of your last data column and save your workbook to remove them.");
            return stringBuilder.ToString();
        }
    }
}
