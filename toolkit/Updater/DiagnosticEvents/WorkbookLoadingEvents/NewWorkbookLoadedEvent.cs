/*
 * Diagnostic event for loading the new workbook. It reports only the base workbook properties,
 * tagged with the New type.
 */
using System.Collections.Generic;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.DiagnosticEvents.WorkbookLoadingEvents
{
    public class NewWorkbookLoadedEvent : WorkbookLoadedEvent
    {
        public override Dictionary<string, object> Props => base.Props;

        public NewWorkbookLoadedEvent(NewUpdaterWorkbook newWorkbook)
            : base(newWorkbook, UpdaterWorkbookType.New)
        {}
    }
}
