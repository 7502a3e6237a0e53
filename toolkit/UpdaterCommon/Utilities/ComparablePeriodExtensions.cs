using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs;

namespace UpdaterCommon.Utilities
{
    public static class ComparablePeriodExtensions
    {
        /// <summary>
        /// The latest fiscal year of the column manager, not after this one, that matches it in having sub periods.
        /// </summary>
        public static Period GetComparableFy(this Period targetFy, ColumnManager comparableColumnManager)
        {
            // Forwards to the static helper so the lookup can be called on any fiscal year period
            // as an extension.
            return PeriodCollectionsHelper.GetComparableFy(targetFy, comparableColumnManager);
        }
    }
}
