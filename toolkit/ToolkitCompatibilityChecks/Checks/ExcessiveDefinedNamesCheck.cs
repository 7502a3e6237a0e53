/*
 * Counts the workbook's defined names and passes when there are at most 5,000, otherwise it
 * returns a fixed failure text. Either way the result is marked fixable.
 */
using System.Linq;
using XlInterface;

namespace ToolkitCompatibilityChecks.Checks
{
    public class ExcessiveDefinedNamesCheck : ICompatibilityCheck
    {
        private const int NamesLimit = 5000;
        private readonly IWorkbook workbook;
        public string CheckName => "Excessive Defined Names";

        private string checkPassed =
            "Your workbook has a reasonable number of defined names that will not cause the program to slow down.";

        private string checkFailed =
            "Your workbook contains more than 5,000 defined names. A large number of defined names can cause the Updater to run much slower. You can remove these defined names using the Names Manager in Excel or contact the Lanvora Support team for assistance. If you are planning to remove unused names, please avoid deleting names starting in z_, MO_, UL_, or AA.";

        public ExcessiveDefinedNamesCheck(IWorkbook activeWorkbook)
        {
            workbook = activeWorkbook;
        }

        public CompatibilityCheckResult Run()
        {
            // The comparison is <=, so exactly 5,000 names passes and 5,001 fails. This local
            // shadows the message field, which is why the field is read below through this.
            var checkPassed = workbook.GetNames().Count() <= NamesLimit;

            return new CompatibilityCheckResult(
                CheckName,
                checkPassed ? this.checkPassed : checkFailed,
                checkPassed,
                CompatibilityCheckResult.Fixable.Yes
            );
        }
    }
}
