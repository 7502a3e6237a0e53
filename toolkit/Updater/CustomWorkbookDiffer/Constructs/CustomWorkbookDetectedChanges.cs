using System.Collections.Generic;
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs;

namespace Updater.CustomWorkbookDiffer.Constructs
{
    /// <summary>
    /// Adds per-sheet custom changes, keyed by sheet name, in a dictionary separate from the one
    /// the base class holds.
    /// </summary>
    public class CustomWorkbookDetectedChanges : WorkbookDetectedChanges
    {
        /// <summary>
        /// A dictionary mapping sheet name to the custom worksheet detected changes. WorkbookDetectedChanges also
        /// contains a dictionary for these, but does not support the addition of CustomSubyearForecastedColumns objects.
        /// </summary>
        public Dictionary<string, CustomWorksheetDetectedChanges> WorksheetDetectedChanges { get; set; } = new Dictionary<string, CustomWorksheetDetectedChanges>();

        /// <summary>
        /// Only code in this assembly can replace the list, but any caller can still add to it or
        /// clear it.
        /// </summary>
        public List<Column> OutdatedPeriods { get; internal set; } = new List<Column>();

        public CustomWorkbookDetectedChanges()
        {
        }
    }
}
