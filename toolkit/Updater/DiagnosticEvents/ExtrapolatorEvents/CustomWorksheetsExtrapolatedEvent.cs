/*
 * Diagnostic event for custom worksheets. The flag chooses between the "added" and "extrapolated"
 * names. The added-worksheet count and the flag are captured at construction and reported through
 * Props.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;
using Updater.WorkExtrapolator;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class CustomWorksheetsExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>()
        {
            { "#addedWorksheets", AddedWorksheetsCount },
            { "customWorksheetsAreExtrapolated", CustomWorksheetsAreExtrapolated }
        };

        private int AddedWorksheetsCount { get; }
        private bool CustomWorksheetsAreExtrapolated { get; }

        public CustomWorksheetsExtrapolatedEvent(CustomWorksheetExtrapolator worksheetExtrapolator, bool customWorksheetsExtrapolated = false)
        {
            if (customWorksheetsExtrapolated)
            {
                EventName = "Custom Worksheets Extrapolated Successfully";
            } else
            {
                EventName = "Custom Worksheets Added Successfully";
            }

            AddedWorksheetsCount = worksheetExtrapolator.AddedWorksheetsCount;
            CustomWorksheetsAreExtrapolated = customWorksheetsExtrapolated;
        }
    }
}
