/*
 * Contract for checks: each check exposes a name and Run, and fixable checks also offer Fix,
 * returning a success flag and a message.
 */
using ToolkitUtilities.Constants;
using XlInterface;

namespace ToolkitCompatibilityChecks
{
    public interface ICompatibilityCheck
    {
        string CheckName { get; }

        CompatibilityCheckResult Run();
    }

    public interface IFixableCompatibilityCheck : ICompatibilityCheck
    {
        (bool FixSuccessful, string ResultMessage) Fix();
    }
}
