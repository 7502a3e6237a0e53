/*
 * Records diagnostics once the detected changes are loaded. The constructor turns a
 * WorkbookDetectedChanges into plain counts, taking every count except the custom worksheet total
 * from the "Model" entry. Props then reports those counts as event properties.
 */
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities.Logging;
using WorkbookDiffer.Constructs;

namespace Updater.DiagnosticEvents.WorkbookLoadingEvents
{
    public class DetectedChangesLoadedEvent : BaseDiagnosticEvent
    {
        private int AddedCustomWorksheets { get; }
        private int AddedRows { get; }
        private int DeletedRows { get; }
        private int AddedAnnualPeriods { get; }
        private int AddedSubyearHistoricalPeriods { get; }
        private int AddedSubyearForecastedPeriods { get; }
        private int AddedCustomColumns { get; }

        /// <summary>
        /// Every count is taken here, so later changes to the passed object do not show up in the
        /// event.
        /// </summary>
        public DetectedChangesLoadedEvent(WorkbookDetectedChanges changes)
        {
            this.EventName = "Detected Changes Loaded Successfully";
            this.AddedCustomWorksheets = changes.CustomWorksheets.Count;
            // Added rows are counted by the keys of their map, while deleted rows are counted
            // directly from their collection.
            this.AddedRows = changes.WorksheetDetectedChanges["Model"].AddedRows.Keys.Count;
            this.DeletedRows = changes.WorksheetDetectedChanges["Model"].DeletedRows.Count;
            this.AddedAnnualPeriods = changes.WorksheetDetectedChanges["Model"].AddedAnnualColumns.Keys.ToList().Count;
            this.AddedSubyearHistoricalPeriods = changes.WorksheetDetectedChanges["Model"].AddedSubYearHistoricalColumns.Keys.ToList().Count;
            this.AddedSubyearForecastedPeriods = changes.WorksheetDetectedChanges["Model"].AddedSubYearForecastedColumns.Keys.ToList().Count;
            this.AddedCustomColumns = changes.WorksheetDetectedChanges["Model"].AddedCustomColumns.Keys.ToList().Count;
        }

        /// <summary>
        /// Each key starts with "#", which marks it as a count. A new dictionary is built on every
        /// read.
        /// </summary>
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            { "#addedCustomWorksheets", this.AddedCustomWorksheets },
            { "#addedRows", this.AddedRows },
            { "#deletedRows", this.DeletedRows },
            { "#addedAnnualperiods", this.AddedAnnualPeriods },
            { "#addedSubyearHistoricalPeriods", this.AddedSubyearHistoricalPeriods },
            { "#addedForecastedSubyearPeriods", this.AddedSubyearForecastedPeriods },
            { "#addedCustomColumns", this.AddedCustomColumns },
        };
    }
}
