using Updater.Constructs.UpdaterWorkbooks;

namespace Updater
{
    /// <summary>
    /// The outcome of an update: the result workbook and, when asked, the variance report
    /// </summary>
    public class UpdaterResult
    {
        /// <summary>
        /// Stores the values as given; nothing checks that a report exists when
        /// VarianceReportRequired is true, so compare the two properties to spot a missing report.
        /// </summary>
        public UpdaterResult(bool success, ResultUpdaterWorkbook resultWorkbook, VarianceReport varianceReport, bool varianceReportRequired)
        {
            Success = success;
            ResultWorkbook = resultWorkbook;
            VarianceReport = varianceReport;
            VarianceReportRequired = varianceReportRequired;
        }

        public bool Success { get; }

        public ResultUpdaterWorkbook ResultWorkbook { get; }

        /// <summary>
        /// The variance report, or null when none was made or making it failed
        /// </summary>
        public VarianceReport VarianceReport { get; }

        /// <summary>
        /// Whether a variance report was to be made
        /// </summary>
        public bool VarianceReportRequired { get; }
    }
}
