/*
 * Diagnostic event carrying the number of custom forecast subyears. The count is taken once at
 * construction and exposed through Props.
 */
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class CustomSubyearExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>()
        {
            { "#customAddedSubyears", CustomAddedSubyears }
        };

        private int CustomAddedSubyears { get; }

        public CustomSubyearExtrapolatedEvent(Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns.CustomForecastedSubyearExtrap customSubyearExtrap)
        {
            EventName = "Custom Subyears Extrapolated Successfully";
            // Count() enumerates the sequence once here; the event keeps only the resulting
            // number.
            CustomAddedSubyears = customSubyearExtrap.CustomAddedForecastSubyears.Count();
        }
    }
}
