/*
 * Immutable outcome of one check: its name, pass flag, description and fixability, all set once by
 * the constructor.
 */
namespace ToolkitCompatibilityChecks
{
    public class CompatibilityCheckResult
    {
        public bool CheckPassed { get; }
        public string CheckName { get; }
        public string CheckResultDescription { get; }
        public Fixable CanBeFixed { get; }

        public CompatibilityCheckResult(string checkName, string resultDescription, bool checkPassed, Fixable fixable)
        {
            CheckName = checkName;
            CheckPassed = checkPassed;
            CheckResultDescription = resultDescription;
            CanBeFixed = fixable;
        }

        /// <summary>
        /// Tells callers whether a failure can be repaired. The checks here return Yes or No.
        /// </summary>
        public enum Fixable
        {
            Yes,
            No,
            Maybe
        }
    }
}
