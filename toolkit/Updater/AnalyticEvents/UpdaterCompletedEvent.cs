/*
 * Gathers the figures of a finished update for analytics. The constructor stores the chosen
 * options and two counts, and Props adds them to the base properties under fixed key names.
 */
using System.Collections.Generic;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;

namespace Updater.AnalyticEvents
{
    /// <summary>
    /// Raised when an update completed; its properties go to analytics
    /// </summary>
    public class UpdaterCompletedEvent : BaseUpdaterEventArgs
    {
        private readonly bool customWorkbookIsGrouped;
        private readonly bool preserveDrivers;
        private readonly bool createVarianceReport;
        private readonly int addedCustomWorksheets;
        private readonly int repositionedRowsCount;

        public UpdaterCompletedEvent(UpdaterWorkbookContainer container, string applicationVersion, bool customWorkbookIsGrouped,
            bool preserveDrivers, bool createVarianceReport, CustomWorkbookDetectedChanges customChanges, int repositionedRowsCount)
            : base(container, applicationVersion)
        {
            this.customWorkbookIsGrouped = customWorkbookIsGrouped;
            this.preserveDrivers = preserveDrivers;
            this.createVarianceReport = createVarianceReport;
            // Only the number of added custom worksheets is kept, and it is read once here; a null
            // customChanges throws at this point.
            addedCustomWorksheets = customChanges.CustomWorksheets.Count;
            this.repositionedRowsCount = repositionedRowsCount;
        }

        public Dictionary<string, object> Props
        {
            get
            {
                // Props adds to whatever dictionary BaseProps returns, and Add throws
                // ArgumentException if any of these five keys is already there.
                var props = BaseProps;
                props.Add("customWorkbookIsGrouped", customWorkbookIsGrouped);
                props.Add("preserveDrivers", preserveDrivers);
                props.Add("createVarianceReport", createVarianceReport);
                props.Add("addedCustomWorksheets", addedCustomWorksheets);
                props.Add("repositionedRowsCount", repositionedRowsCount);
                return props;
            }
        }
    }
}
