using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ToolkitUtilities.Extensions;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Constructs
{
    public class PeriodCollectionsHelper
    {
        public List<Period> OriginalPeriods { get; }
        public List<Period> CustomPeriods { get; }
        public List<Period> NewPeriods { get; }
        public List<Period> OriginalForecastedSubyears { get; }
        public List<Period> CustomForecastedSubyears { get; }
		public List<Period> NewForecastedSubyears { get; }

        public PeriodCollectionsHelper(UpdaterWorkbookContainer workbookContainer)
		{
			// Each Model must be a StandardWorksheet. The lists keep the enumeration order of
			// PeriodHeaders keys, and later steps rely on that order.
			OriginalPeriods = ((StandardWorksheet)workbookContainer.OriginalWorkbook.Model).ColumnManager.PeriodHeaders.Keys.ToList();
		    CustomPeriods = ((StandardWorksheet)workbookContainer.CustomWorkbook.Model).ColumnManager.PeriodHeaders.Keys.ToList();
		    NewPeriods = ((StandardWorksheet)workbookContainer.NewWorkbook.Model).ColumnManager.PeriodHeaders.Keys.ToList();
		    OriginalForecastedSubyears = GetForecastedSubyears(OriginalPeriods, workbookContainer.OriginalWorkbook.MrqPeriod);
		    CustomForecastedSubyears = GetForecastedSubyears(CustomPeriods, workbookContainer.CustomWorkbook.MrqPeriod);
            NewForecastedSubyears = GetForecastedSubyears(NewPeriods, workbookContainer.NewWorkbook.MrqPeriod);
		}

        /// <summary>
        /// Finds the latest annual period, not after the target fiscal year, that matches the
        /// target fiscal year with respect to having SubPeriods.
        /// </summary>
        /// <returns>The most recent fiscal year that matches with respect to the SubPeriod requirement.</returns>
        /// <param name="targetFy">Fiscal year to query against the most recent fiscal year.</param>
        /// <param name="comparableColumnManager">The ColumnManager whose periods are searched.</param>
        public static Period GetComparableFy(Period targetFy, 
                                                             ColumnManager comparableColumnManager)
        {
            // Throws InvalidOperationException when no period qualifies. The target itself counts,
            // since <= is used. "Latest" means last in key order. Example: keys FY21 (sub), FY22
            // (no sub), FY23 (sub) with target FY23 (sub) gives FY23; with target FY22 (sub) it
            // gives FY21.
            return comparableColumnManager.PeriodHeaders.Keys.Last(p => p.IsAnnual && p.HasSubPeriods == targetFy.HasSubPeriods && p <= targetFy);
        }
        
        /// <summary>
        /// Gets the forecasted subyear periods, i.e. the non-annual periods after the mrq period.
        /// </summary>
        /// <returns>The subyear fiscal years.</returns>
        private List<Period> GetForecastedSubyears(List<Period> periods, Period mrqPeriod)
        {
            // Strictly after the mrq: the mrq period itself is never included, and neither is any
            // annual period.
            return periods.Where(p => !p.IsAnnual && p.ToolkitPeriodCompareTo(mrqPeriod) > 0).ToList();
        }
    }
}
