/*
 * Diagnostic event reporting how many subyears the combined Lanvora and custom extrapolator holds.
 * The count is captured once at construction and reported through Props.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class LanvoraAndCustomSubyearExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            {"#lanvoraAndCustomSubyears", LanvoraAndCustomSubyears }
        };

        private int LanvoraAndCustomSubyears { get; }

        public LanvoraAndCustomSubyearExtrapolatedEvent(Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraAndCustomSubyearExtrap lanvoraAndCustomSubyearExtrap)
        {
            EventName = "Lanvora and Custom Added Subyear Extrapolation Complete";
            LanvoraAndCustomSubyears = lanvoraAndCustomSubyearExtrap.LanvoraAndCustomSubyears.Count;
        }
    }
}
