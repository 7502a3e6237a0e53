using System.Collections.Generic;
using XlInterface;

namespace ResearchUtilities.GuidanceBottomTable.Constructs
{
    /// <summary>A guidance table at the bottom of the model worksheet (quarterly, half-yearly or annual).</summary>
    public interface IGuidanceTable
    {
        string TableName { get; }

        string ReportDateName { get; }

        string ApplicablePeriodName { get; }

        /// <summary>
        /// Nullable because a table may have no is-latest row; callers check IsLatest before using
        /// it.
        /// </summary>
        string? IsLatestName { get; }

        IRange? TableRange { get; }

        IRange? ReportDate { get; }

        IRange? ApplicablePeriod { get; }

        IRange? IsLatest { get; }

        bool TableRangeExists();

        /// <summary>
        /// Callers reload after inserting rows so the range properties cover the new rows.
        /// </summary>
        void Reload();

        IRange? GetLastRowInTable();

        IEnumerable<string?>? GetAddedDataNames();

        IRange? GetDataRowRange();
    }
}
