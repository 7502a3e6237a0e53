/*
 * Diagnostic event exposing a map of new annual periods. Props returns the map under a single key.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class NewAnnualsExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            { "#newLanvoraAddedAnnualPeriods", NewAddedFyCountMap }
        };

        private Dictionary<string, int> NewAddedFyCountMap { get; }

        public NewAnnualsExtrapolatedEvent(Updater.WorkExtrapolator.ColumnExtrapolation.LanvoraColumns.NewAnnualExtrap newAnnualExtrap)
        {
            EventName = "New Annuals Extrapolated Successfully";
            // Stores a reference to the extrapolator's map, not a copy.
            NewAddedFyCountMap = newAnnualExtrap.NewAddedFyCountMap;
        }
    }
}
