using System.Collections.Generic;
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.CustomWorkbookDiffer.Constructs
{
    public class CustomWorksheetDetectedChanges : WorksheetDetectedChanges
    {
        /// <summary>
        /// The subyear forecasted columns that have been added through the CUSTOM wb.
        /// These columns should not be colorized down
        /// </summary>
        public SortedDictionary<Period, IRange> AddedCustomOnlySubyearForecastedColumns { get; set; }
            = new SortedDictionary<Period, IRange>();

        /// <summary>
        /// Keyed and ordered like the forecasted set, so enumeration follows the Period comparer
        /// rather than insertion order.
        /// </summary>
        public SortedDictionary<Period, IRange> AddedCustomOnlySubyearHistoricalColumns { get; set; }
            = new SortedDictionary<Period, IRange>();

        /// <summary>
        /// The worksheet name goes to the base; both added-column dictionaries start empty, not
        /// null.
        /// </summary>
        public CustomWorksheetDetectedChanges(string worksheetName) : base(worksheetName)
        {
        }
    }
}
