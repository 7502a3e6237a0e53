/*
 * Diagnostic event reporting how many new-only forecasted subyears the Lanvora subyear
 * extrapolator holds. The count is captured at construction and returned through Props.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class LanvoraSubyearExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            {"#lanvoraAddedForecastSubyears", LanvoraAddedForecastSubyears }
        };

        private int LanvoraAddedForecastSubyears { get; }

        public LanvoraSubyearExtrapolatedEvent(Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraSubyearExtrapolator lanvoraSubyearExtrapolator)
        {
            EventName = "Lanvora Subyear Extrapolation Complete";
            LanvoraAddedForecastSubyears = lanvoraSubyearExtrapolator.NewOnlyForecastedSubyears.Count;
        }
    }
}
