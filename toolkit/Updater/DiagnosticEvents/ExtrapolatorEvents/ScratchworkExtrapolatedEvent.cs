/*
 * Diagnostic event reporting how many scratchwork columns the adder holds. The count is taken once
 * at construction.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class ScratchworkExtrapolatedEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>()
        {
            { "#customScratchworkColumns", ScratchworkColumns }
        };

        private int ScratchworkColumns { get; }

        public ScratchworkExtrapolatedEvent(Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns.ScratchworkColumnAdder scratchworkAdder)
        {
            EventName = "Scratchwork Addition Complete";
            ScratchworkColumns = scratchworkAdder.ScratchworkColumns.Count;
        }
    }
}
