/*
 * Diagnostic event for loading the original workbook. It adds nothing beyond the base properties,
 * tagged with the Original type.
 */
using System.Collections.Generic;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.DiagnosticEvents.WorkbookLoadingEvents
{
    public class OriginalWorkbookLoadedEvent : WorkbookLoadedEvent
    {
        public override Dictionary<string, object> Props => base.Props;

        public OriginalWorkbookLoadedEvent(OriginalUpdaterWorkbook originalWorkbook)
            : base(originalWorkbook, UpdaterWorkbookType.Original)
        {}
    }
}
