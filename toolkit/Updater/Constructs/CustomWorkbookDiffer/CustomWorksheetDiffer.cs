using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using XlInterface;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Constructs.CustomWorkbookDiffer
{
    public class CustomWorksheetDiffer : WorksheetDiffer
    {
        private readonly NewUpdaterWorkbook newUpdaterWorkbook;

        public CustomWorksheetDiffer(
            WorksheetDifferProperties worksheetDifferProperties,
            WorkbookDiffer.WorkbookDiffer workbookDiffer,
            NewUpdaterWorkbook newUpdaterWorkbook)
            : base(worksheetDifferProperties, workbookDiffer)
        {
            this.newUpdaterWorkbook = newUpdaterWorkbook;
        }

        public override WorksheetDetectedChanges Diff()
        {
            // The as cast yields null unless base.Diff returns a CustomWorksheetDetectedChanges,
            // such as the one InitializeDetectedChanges builds. A null here makes both detect
            // calls below throw.
            var detectedChanges = base.Diff() as CustomWorksheetDetectedChanges;

            // These two calls can run in either order. Each only reads what the base found and
            // writes to its own collection.
            DetectCustomOnlyAddedHistoricalSubyearColumns(detectedChanges);
            DetectCustomOnlyAddedForecastedSubyearColumns(detectedChanges);

            return detectedChanges;
        }

        public override WorksheetDetectedChanges InitializeDetectedChanges()
        {
            return new CustomWorksheetDetectedChanges(WorksheetName);
        }

        /// <summary>
        /// Detect forecasted subyear periods added by the custom user that aren't in the new workbook.
        /// If they are in the new workbook then they'll be detected as regular AddedForecastedSubyearColumns
        /// by the base (like all other custom periods are).
        /// </summary>
        internal void DetectCustomOnlyAddedForecastedSubyearColumns(CustomWorksheetDetectedChanges customChanges)
        {
            // Only the custom-only collection is written in this loop, so enumerating these keys
            // is not disturbed by the writes.
            foreach (Period addedCustomPeriod in customChanges.AddedSubYearForecastedColumns.Keys)
            {
                // A period survives this filter only if the new workbook's headers for this sheet
                // lack it. Periods the new workbook also has stay as regular added columns.
                if (!newUpdaterWorkbook.GetColumnManagerByWorksheet(WorksheetName).PeriodHeaders.ContainsKey(addedCustomPeriod))
                {
                    customChanges.AddedCustomOnlySubyearForecastedColumns.Add(addedCustomPeriod, customChanges.AddedSubYearForecastedColumns[addedCustomPeriod]);
                }
            }
        }

        /// <summary>
        /// Detect historical subyear periods added by the custom user that aren't in the new workbook.
        /// If they are in the new workbook then they'll be detected as regular AddedHistoricalSubyearColumns
        /// by the base (like all other custom periods are).
        /// See EBGN-8979 for a reason why this is needed.
        /// </summary>
        internal void DetectCustomOnlyAddedHistoricalSubyearColumns(CustomWorksheetDetectedChanges customChanges)
        {
            foreach (Period addedCustomPeriod in customChanges.AddedSubYearHistoricalColumns.Keys)
            {
                if (!newUpdaterWorkbook.GetColumnManagerByWorksheet(WorksheetName).PeriodHeaders.ContainsKey(addedCustomPeriod))
                {
                    customChanges.AddedCustomOnlySubyearHistoricalColumns.Add(addedCustomPeriod, customChanges.AddedSubYearHistoricalColumns[addedCustomPeriod]);
                }
            }
        }
    }
}
