/*
 * Records diagnostics when the custom workbook loads. It adds three custom-workbook facts to the
 * base workbook properties: the annual grouping flag, a count of extra worksheets, and whether a
 * Drivers sheet exists.
 */
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.DiagnosticEvents.WorkbookLoadingEvents
{
    public class CustomWorkbookLoadedEvent : WorkbookLoadedEvent
    {
        private readonly bool customWorkbookIsGrouped;
        private readonly int customWorksheetsAdded;
        private readonly bool hasDriversWorksheet;

        public override Dictionary<string, object> Props
        {
            get
            {
                // The base getter builds a new dictionary on every read, so these Add calls never
                // hit keys left over from an earlier read.
                Dictionary<string, object> props = base.Props;
                props.Add("customWorkbookIsGrouped", customWorkbookIsGrouped);
                props.Add("#customWorksheetsAdded", customWorksheetsAdded);
                props.Add("hasDriversWorksheet", hasDriversWorksheet);

                return props;
            }
        }

        public CustomWorkbookLoadedEvent(CustomUpdaterWorkbook customWorkbook)
            : base(customWorkbook, UpdaterWorkbookType.Custom)
        {
            this.customWorkbookIsGrouped = customWorkbook.IsAnnualGrouped;
            // Counts worksheet names that are not in the standard worksheet name list. For
            // example, Model, Drivers and two user sheets give 2.
            this.customWorksheetsAdded = customWorkbook.WorksheetNames
                .Where(x => !LanvoraNames.Worksheets.GetLanvoraWorksheetNames.Contains(x))
                .ToList().Count;
            hasDriversWorksheet = customWorkbook.HasWorksheet("Drivers");
        }
    }
}
